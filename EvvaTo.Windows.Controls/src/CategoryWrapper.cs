/*
 * Wraps an arbitrary category object, which stays read-only, together with settable items, enabled
 * and empty state that raise PropertyChanged only when a value actually changes, and lets a
 * visitor process the wrapper through Accept.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace EvvaTo.Windows.Controls
{
	internal class CategoryWrapper : IVisitableCategoryWrapper, INotifyPropertyChanged
	{
		private readonly object sourceCategoryObject;
		private IEnumerable categoryItems;
		private bool isEnabled;
		private bool isEmpty;

		public CategoryWrapper(object sourceCategoryObject)
		{
			this.sourceCategoryObject = sourceCategoryObject;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public object SourceCategoryObject
		{
			get { return sourceCategoryObject; }
		}

		public IEnumerable CategoryItems
		{
			get { return categoryItems; }
			set
			{
				// Compares by reference, so assigning a different collection with equal contents
				// still raises the notification.
				if (categoryItems != value)
				{
					categoryItems = value;
					OnPropertyChanged("CategoryItems");
				}
			}
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled != value)
				{
					isEnabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
		}

		public bool IsEmpty
		{
			get { return isEmpty; }
			set
			{
				if (isEmpty != value)
				{
					isEmpty = value;
					OnPropertyChanged("IsEmpty");
				}
			}
		}

		public void Accept(ICategoryWrapperVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}

			// Hands this wrapper to the visitor, which decides how to process it.
			visitor.Visit(this);
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null, so nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
