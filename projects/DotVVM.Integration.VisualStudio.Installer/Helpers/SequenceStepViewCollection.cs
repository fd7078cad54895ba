using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	/// <summary>
	/// An ordered list of step views with a current index. A special view can be shown over the
	/// sequence without changing the index. Every item must implement ISequenceStepView, because
	/// the casts in the navigation methods assume it.
	/// </summary>
	internal class SequenceStepViewCollection<T>
	{
		private Action<T> ViewActivationFunction { get; set; }
		private List<T> Views { get; set; } = new List<T>();

		public SequenceStepViewCollection(Action<T> viewActivationFunction)
		{
			ViewActivationFunction = viewActivationFunction;
		}

		#region Special views handling
		/// <summary>
		/// Gets the value indicating wether any view has been set as special view. Special view is not a part of steps sequence.
		/// </summary>
		public bool IsSpecialView { get; protected set; }
		/// <summary>
		/// Gets the active special view.
		/// </summary>
		public T ActiveSpecialView { get; protected set; }
		/// <summary>
		/// Gets the current view index.
		/// </summary>
		public int CurrentViewIndex { get; protected set; }
		#endregion

		public T GetCurrentView()
		{
			if (IsSpecialView)
				return ActiveSpecialView;
			return Get(CurrentViewIndex);
		}

		/// <summary>
		/// Gets the previous step view, or default if current view is the first step.
		/// </summary>
		public T GetPreviousView()
		{
			if (IsSpecialView)
				return default(T);
			if (CurrentViewIndex - 1 < 0)
				return default(T);
			return Views[CurrentViewIndex - 1];
		}

		/// <summary>
		/// Gets the next step view, or default if current view is the last step.
		/// </summary>
		public T GetNextView()
		{
			if (IsSpecialView)
				return default(T);
			if (CurrentViewIndex + 1 > Views.Count - 1)
				return default(T);
			return Views[CurrentViewIndex + 1];
		}

		/// <summary>
		/// Navigates to previous step, throws if current view is the first step.
		/// </summary>
		public void MovePreviousView()
		{
			if (IsSpecialView)
				return;
			if (CurrentViewIndex - 1 < 0)
				throw new Exception("Cannot show previous window. Current window is first window in sequence.");
			// The target is fetched before the index changes. The post-decrement then hides the
			// old view, and the new one is shown after it.
			var toShow = this.GetISequenceStepView(CurrentViewIndex - 1);
			this.GetISequenceStepView(CurrentViewIndex--).OnViewHidding?.Invoke(SequenceDirection.Back);
			toShow.OnViewDisplaying?.Invoke(SequenceDirection.Back);
			ViewActivationFunction.Invoke((T)toShow);
		}

		/// <summary>
		/// Navigates to next step, throws if current view is the last step.
		/// </summary>
		public void MoveNextView()
		{
			if (IsSpecialView)
				return;
			if (CurrentViewIndex + 1 > Views.Count - 1)
				throw new Exception("Cannot show next window. Current window is the last one.");
			// Same order as moving back: hide the current view, bump the index, then display and
			// activate the next one.
			var toShow = this.GetISequenceStepView(CurrentViewIndex + 1);
			GetISequenceStepView(CurrentViewIndex++).OnViewHidding?.Invoke(SequenceDirection.Forward);
			toShow.OnViewDisplaying?.Invoke(SequenceDirection.Forward);
			ViewActivationFunction.Invoke((T)toShow);
		}

		/// <summary>
		/// This constructor leaves ViewActivationFunction null, so the Move methods and the
		/// special-view methods throw until one is set.
		/// </summary>
		public SequenceStepViewCollection()
		{
			this.Views = new List<T>();
		}

		public void Add(ISequenceStepView item)
		{
			this.Views.Add((T)item);
		}

		public void Remove(ISequenceStepView item)
		{
			this.Views.Remove((T)item);
		}

		public ISequenceStepView GetISequenceStepView(int i)
		{
			return (ISequenceStepView)this.Views[i];
		}

		/// <summary>
		/// Gets the index of given view.
		/// </summary>
		public virtual int GetIndex(T item)
		{
			return this.Views.IndexOf(item);
		}

		/// <summary>
		/// Gets the index of given view.
		/// </summary>
		public int GetIndex(ISequenceStepView item)
		{
			return GetIndex((T)item);
		}

		/// <summary>
		/// Gets the view at index.
		/// </summary>
		public T Get(int i)
		{
			if (i >= Views.Count || i < 0)
				return default(T);
			return Views[i];
		}

		/// <summary>
		/// Gets the amount of views in the sequence.
		/// </summary>
		public int Count { get { return Views.Count; } }

		/// <summary>
		/// Sets view as special view. Special view is not a part of steps sequence.
		/// </summary>
		public void ShowSpecialView(T specialView)
		{
			((ISequenceStepView)this.GetCurrentView()).OnViewHidding?.Invoke(SequenceDirection.SpecialShowing);
			IsSpecialView = true;
			ActiveSpecialView = specialView;
			ViewActivationFunction.Invoke(specialView);
		}

		/// <summary>
		/// Deactivates special view.
		/// </summary>
		public void CloseSpecialView()
		{
			// The view at the unchanged CurrentViewIndex is restored, which is the step shown
			// before the special view opened.
			var x = GetISequenceStepView(CurrentViewIndex);
			x.OnViewDisplaying?.Invoke(SequenceDirection.SpecialClosing);
			IsSpecialView = false;
			ActiveSpecialView = default(T);
			ViewActivationFunction.Invoke((T)x);
		}

		/// <summary>
		/// Moves to the given view
		/// </summary>
		public void MoveTo(ISequenceStepView view)
		{
			(GetCurrentView() as ISequenceStepView)?.OnViewHidding?.Invoke(SequenceDirection.Forward);
			// A view not in the list gives -1. It is then shown as a special view, and the
			// current index is kept.
			int index = GetIndex(view);
			IsSpecialView = index < 0;
			ActiveSpecialView = IsSpecialView ? (T)view : default(T);
			if (!IsSpecialView)
				CurrentViewIndex = index;
			view?.OnViewDisplaying?.Invoke(SequenceDirection.Forward);
			ViewActivationFunction.Invoke((T)view);
		}
	}

	internal class SequenceStepViewCollection : SequenceStepViewCollection<object>
	{
		/// <summary>
		/// Boxes item and looks it up with the base object overload.
		/// </summary>
		public virtual int GetIndex<T>(T item)
		{
			return base.GetIndex(item);
		}

		public T Get<T>(int i)
		{
			return (T)this.Get(i);
		}
	}
}
