// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Generic;
using DotVVM.Framework.Binding;

namespace DotVVM.Framework.Controls
{
    // Control classes. Design-time code compares them with the user's project by full name and reads their
    // registered properties' names; they do not render anything here.

    public abstract class DotvvmControl : DotvvmBindableObject
    {
    }

    /// <summary>A plain HTML element; the tag name is its activation parameter.</summary>
    public class HtmlGenericControl : DotvvmControl, IControlWithHtmlAttributes
    {
        public static readonly DotvvmProperty InnerTextProperty = DotvvmProperty.Register<string, HtmlGenericControl>(c => c.InnerText, null);

        public HtmlGenericControl()
        {
        }

        public HtmlGenericControl(string tagName)
        {
            TagName = tagName;
        }

        public string TagName { get; protected set; }

        /// <summary>The HTML attributes of the element (any attribute that is not a property).</summary>
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();

        public string InnerText { get; set; }
    }

    /// <summary>Text content; a binding written in text is its Text property.</summary>
    public class Literal : DotvvmControl
    {
        public static readonly DotvvmProperty TextProperty = DotvvmProperty.Register<object, Literal>(c => c.Text, "");

        public object Text { get; set; }
    }

    public abstract class CompositeControl : DotvvmControl
    {
    }

    /// <summary>Default base class of markup controls (.dotcontrol).</summary>
    public class DotvvmMarkupControl : HtmlGenericControl
    {
    }

    public class RouteLink : HtmlGenericControl
    {
        public static readonly DotvvmProperty RouteNameProperty = DotvvmProperty.Register<string, RouteLink>(c => c.RouteName, null);

        public string RouteName { get; set; }
    }

    /// <summary>Content of a master page's placeholder.</summary>
    public class Content : DotvvmControl
    {
        public static readonly DotvvmProperty ContentPlaceHolderIDProperty = DotvvmProperty.Register<string, Content>(c => c.ContentPlaceHolderID, null);

        public string ContentPlaceHolderID { get; set; }
    }

    public class RequiredResource : DotvvmControl
    {
        public static readonly DotvvmProperty NameProperty = DotvvmProperty.Register<string, RequiredResource>(c => c.Name, null);

        public string Name { get; set; }
    }

    public abstract class GridViewColumn : DotvvmBindableObject
    {
    }

    /// <summary>A template property value (markup content instantiated later).</summary>
    public interface ITemplate
    {
    }

    /// <summary>Writes HTML output (only passed through by this project).</summary>
    public interface IHtmlWriter
    {
    }

    /// <summary>Marks a control that accepts any HTML attribute.</summary>
    public interface IControlWithHtmlAttributes
    {
    }

    public interface IDotvvmObjectLike
    {
    }

    /// <summary>A value or a binding of a value (compared by type only).</summary>
    public struct ValueOrBinding
    {
    }

    public enum TextBoxType
    {
        Normal,
        Password,
        MultiLine,
        Telephone,
        Url,
        Email,
        Date,
        Time,
        Color,
        Search
    }
}
