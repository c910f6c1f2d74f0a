using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace EvvaTo.Windows.Controls
{
	/// <summary>
	/// Represents a dynamic list of wrapped categories. Forwards
	/// some method calls to the individual wrappers.
	/// </summary>
	internal class CategoryCollection : NotifyCollectionChangedWrapper<IVisitableCategoryWrapper>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CategoryCollection"/> class.
		/// </summary>
		/// <param name="sourceCategories">
		/// A set of objects that represent all source categories.
		/// </param>
		public CategoryCollection(IEnumerable sourceCategories)
			: base(sourceCategories)
		{
		}



		/// <summary>
		/// Accepts a visitor class for the Visitor pattern.
		/// </summary>
		/// <param name="visitor">An object that can visit a category wrapper object.</param>
		public void Accept(ICategoryWrapperVisitor visitor)
		{
			// Each wrapper is visited in collection order.
			foreach (IVisitableCategoryWrapper categoryWrapper in this)
			{
				categoryWrapper.Accept(visitor);
			}
		}



		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionInsert(object, int)"/> events.
		/// </summary>
		/// <param name="item">The newly inserted item.</param>
		/// <param name="index">The index of the first newly inserted item.</param>
		protected override void OnAdd(object item, int index)
		{
			// A new wrapper is made for each source item, so the wrapper index always equals the
			// source index.
			IVisitableCategoryWrapper categoryWrapper = CreateWrapper(item);
			this.Insert(index, categoryWrapper);
		}

		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionRemove(object, int)"/> events.
		/// </summary>
		/// <param name="item">The removed item.</param>
		/// <param name="index">The index of the first newly removed item.</param>
		protected override void OnRemove(object item, int index)
		{
			// No filter is applied, so the source index is used as the wrapper index directly.
			this.RemoveAt(index);
		}

		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionReplace(object, object, int)"/> events.
		/// </summary>
		/// <param name="newItem">The new item.</param>
		/// <param name="oldItem">The old item.</param>
		/// <param name="index">The index of the replaced item.</param>
		protected override void OnReplace(object newItem, object oldItem, int index)
		{
			// The new item gets a fresh wrapper rather than reusing the old one.
			IVisitableCategoryWrapper categoryWrapper = CreateWrapper(newItem);
			this.ReplaceWrapper(index, categoryWrapper);
		}

		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionChanged"/> events.
		/// </summary>
		protected override void OnClear()
		{
			this.Clear();
		}

		/// <summary>
		/// Gets the source collection items that the newly created wrapper collection should wrap.
		/// </summary>
		/// <returns>
		/// A set of all source collection items that the newly created wrapper collection should wrap.
		/// </returns>
		protected override IEnumerable<IVisitableCategoryWrapper> GetInitialItems()
		{
			// A lazy sequence; wrappers are created only when the base class enumerates it.
			return SourceCollection
                .Cast<object>()
                .Select(sourceCategory => CreateWrapper(sourceCategory))
                .Cast<IVisitableCategoryWrapper>();
		}


        private static IVisitableCategoryWrapper CreateWrapper(object item)
        {
            return new CategoryWrapper(item);
        }
	}
}
