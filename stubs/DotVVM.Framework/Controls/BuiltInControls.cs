// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Generic;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.ControlTree;

namespace DotVVM.Framework.Controls
{
    // The built-in controls the project names (the light bulb turns HTML elements into them, generates GridView
    // columns, and the HTML editor treats InlineScript as script), with the properties it writes or reads. They do
    // not render anything here.

    public class Button : HtmlGenericControl
    {
        public static readonly DotvvmProperty TextProperty = DotvvmProperty.Register<string, Button>(c => c.Text, "");
        public static readonly DotvvmProperty ClickProperty = DotvvmProperty.Register<Command, Button>(c => c.Click, null);
        public static readonly DotvvmProperty IsSubmitButtonProperty = DotvvmProperty.Register<bool, Button>(c => c.IsSubmitButton, false);
        public static readonly DotvvmProperty ButtonTagNameProperty = DotvvmProperty.Register<string, Button>(c => c.ButtonTagName, "input");
        public static readonly DotvvmProperty EnabledProperty = DotvvmProperty.Register<bool, Button>(c => c.Enabled, true);

        /// <summary>
        /// Text is a plain auto-property with no link to GetValue or SetValue, so
        /// SetValue(TextProperty, ...) leaves it unchanged, and it starts null while the registered
        /// default is an empty string; in DotVVM the CLR property of a registered DotVVM property
        /// reads and writes through GetValue and SetValue.
        /// </summary>
        public string Text { get; set; }
        public Command Click { get; set; }
        public bool IsSubmitButton { get; set; }
        public string ButtonTagName { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class TextBox : HtmlGenericControl
    {
        public static readonly DotvvmProperty TextProperty = DotvvmProperty.Register<string, TextBox>(c => c.Text, "");
        public static readonly DotvvmProperty TypeProperty = DotvvmProperty.Register<TextBoxType, TextBox>(c => c.Type, TextBoxType.Normal);
        public static readonly DotvvmProperty EnabledProperty = DotvvmProperty.Register<bool, TextBox>(c => c.Enabled, true);

        public string Text { get; set; }
        public TextBoxType Type { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class CheckBox : HtmlGenericControl
    {
        public static readonly DotvvmProperty CheckedProperty = DotvvmProperty.Register<bool, CheckBox>(c => c.Checked, false);
        public static readonly DotvvmProperty CheckedValueProperty = DotvvmProperty.Register<object, CheckBox>(c => c.CheckedValue, null);
        public static readonly DotvvmProperty TextProperty = DotvvmProperty.Register<string, CheckBox>(c => c.Text, "");
        public static readonly DotvvmProperty EnabledProperty = DotvvmProperty.Register<bool, CheckBox>(c => c.Enabled, true);

        public bool Checked { get; set; }
        public object CheckedValue { get; set; }
        public string Text { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class RadioButton : HtmlGenericControl
    {
        public static readonly DotvvmProperty GroupNameProperty = DotvvmProperty.Register<string, RadioButton>(c => c.GroupName, null);
        public static readonly DotvvmProperty CheckedValueProperty = DotvvmProperty.Register<object, RadioButton>(c => c.CheckedValue, null);
        public static readonly DotvvmProperty EnabledProperty = DotvvmProperty.Register<bool, RadioButton>(c => c.Enabled, true);

        public string GroupName { get; set; }
        public object CheckedValue { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class ComboBox : HtmlGenericControl
    {
        public static readonly DotvvmProperty DataSourceProperty = DotvvmProperty.Register<object, ComboBox>(c => c.DataSource, null);
        public static readonly DotvvmProperty SelectedValueProperty = DotvvmProperty.Register<object, ComboBox>(c => c.SelectedValue, null);
        public static readonly DotvvmProperty EnabledProperty = DotvvmProperty.Register<bool, ComboBox>(c => c.Enabled, true);

        public object DataSource { get; set; }
        public object SelectedValue { get; set; }
        public bool Enabled { get; set; } = true;
    }

    /// <summary>A table of the DataSource's items, one cell per column.</summary>
    public class GridView : HtmlGenericControl
    {
        public static readonly DotvvmProperty DataSourceProperty = DotvvmProperty.Register<object, GridView>(c => c.DataSource, null);
        public static readonly DotvvmProperty ColumnsProperty = DotvvmProperty.Register<List<GridViewColumn>, GridView>(c => c.Columns, null);

        public object DataSource { get; set; }

        [MarkupOptions(AllowBinding = false, MappingMode = MappingMode.InnerElement)]
        [DataSourceItemDataContextChange]
        public List<GridViewColumn> Columns { get; set; } = new List<GridViewColumn>();
    }

    public class GridViewTextColumn : GridViewColumn
    {
        public static readonly DotvvmProperty ValueBindingProperty = DotvvmProperty.Register<IValueBinding, GridViewTextColumn>(c => c.ValueBinding, null);
        public static readonly DotvvmProperty HeaderProperty = DotvvmProperty.Register<string, GridViewTextColumn>(c => c.Header, null);

        public IValueBinding ValueBinding { get; set; }
        public string Header { get; set; }
    }

    public class GridViewCheckBoxColumn : GridViewColumn
    {
        public static readonly DotvvmProperty ValueBindingProperty = DotvvmProperty.Register<IValueBinding, GridViewCheckBoxColumn>(c => c.ValueBinding, null);
        public static readonly DotvvmProperty HeaderProperty = DotvvmProperty.Register<string, GridViewCheckBoxColumn>(c => c.Header, null);

        public IValueBinding ValueBinding { get; set; }
        public string Header { get; set; }
    }

    /// <summary>Repeats its content (the item template) for each item of the DataSource.</summary>
    [ControlMarkupOptions(DefaultContentProperty = nameof(ItemTemplate))]
    public class Repeater : HtmlGenericControl
    {
        public static readonly DotvvmProperty DataSourceProperty = DotvvmProperty.Register<object, Repeater>(c => c.DataSource, null);
        public static readonly DotvvmProperty ItemTemplateProperty = DotvvmProperty.Register<ITemplate, Repeater>(c => c.ItemTemplate, null);
        public static readonly DotvvmProperty WrapperTagNameProperty = DotvvmProperty.Register<string, Repeater>(c => c.WrapperTagName, "div");

        public object DataSource { get; set; }

        [MarkupOptions(AllowBinding = false, MappingMode = MappingMode.InnerElement)]
        [DataSourceItemDataContextChange]
        public ITemplate ItemTemplate { get; set; }

        public string WrapperTagName { get; set; }
    }

    /// <summary>A master page's placeholder, filled by the Content with the same ID in a page.</summary>
    public class ContentPlaceHolder : DotvvmControl
    {
        public static readonly DotvvmProperty IDProperty = DotvvmProperty.Register<string, ContentPlaceHolder>(c => c.ID, null);

        public string ID { get; set; }
    }

    /// <summary>A script written in the page (its content is JavaScript).</summary>
    public class InlineScript : DotvvmControl
    {
    }
}
