using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace EvvaTo.Windows.Controls
{
	/// <summary>
	/// Represents a dynamic data collection that filters the elements of its source enumeration
	/// and provides notifications when items are created and removed.
	/// </summary>
	internal class SelfFilteringObservableCollection : NotifyCollectionChangedWrapper<object>
	{
		/// <summary>
		/// A function that can filter the source enumeration. The <see cref="SelfFilteringObservableCollection"/>
		/// class will automatically detect all insert and remove operations that this function produces.
		/// </summary>
		private Func<IEnumerable, IEnumerable> filterFunc = null;



		/// <summary>
		/// Initializes a new instance of the <see cref="SelfFilteringObservableCollection"/> class. 
		/// </summary>
		/// <param name="sourceEnumeration">The source enumeration that contains the elements to wrap.</param>
		public SelfFilteringObservableCollection(IEnumerable sourceEnumeration)
			: base(sourceEnumeration)
		{
		}



		/// <summary>
		/// Gets or sets a function that can filter the source enumeration. The <see cref="SelfFilteringObservableCollection"/>
		/// class will automatically detect all insert and remove operations that this function produces.
		/// </summary>
		public Func<IEnumerable, IEnumerable> FilterFunc
		{
			get
			{
				return this.filterFunc;
			}
			set
			{
				this.filterFunc = value;
				// Setting the filter re-syncs the wrapper list in place, so listeners see
				// individual inserts and removes rather than one reset.
				this.HandleFilterFunctionChanged();
			}
		}



		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionInsert(object, int)"/> events.
		/// </summary>
		/// <param name="item">The inserted items.</param>
		/// <param name="index">The index of the first newly inserted item.</param>
		protected override void OnAdd(object item, int index)
		{
			// Items the filter rejects never reach the wrapper list, so a source insert can leave
			// this collection unchanged.
			if (this.IsItemInFilteredCollection(item))
			{
				// The wrapper position is the count of source items before index that pass the
				// filter; with source [a, b, c], index 2 and only a passing, the item goes in at
				// 0.
				int mappedIndex = this.MapIndex(index);
				this.Insert(mappedIndex, item);
			}
		}

		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionRemove(object, int)"/> events.
		/// </summary>
		/// <param name="item">The removed item.</param>
		/// <param name="index">The index of the removed item.</param>
		protected override void OnRemove(object item, int index)
		{
			// A source item that the filter rejects has no wrapper, so there is nothing to remove.
			if (this.IsItemInFilteredCollection(item))
			{
				int mappedIndex = this.MapIndex(index);
				this.RemoveAt(mappedIndex);
			}
		}

		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionReplace(object, object, int)"/> events.
		/// </summary>
		/// <param name="newItem">The new item.</param>
		/// <param name="oldItem">The old item.</param>
		/// <param name="index">The index of the replaced item.</param>
		protected override void OnReplace(object newItem, object oldItem, int index)
		{
			// Both items are tested on their own, because a replace can move an item into or out
			// of the filtered view.
			bool newItemIsInFilteredCollection = this.IsItemInFilteredCollection(newItem);
			bool oldItemIsInFilteredCollection = this.IsItemInFilteredCollection(oldItem);

			if (!newItemIsInFilteredCollection && !oldItemIsInFilteredCollection)
			{
				// No action needed. This event is irrelevant for this collection.
				return;
			}

			// Handle replace event.
			int mappedIndex = this.MapIndex(index);
			if (newItemIsInFilteredCollection && !oldItemIsInFilteredCollection)
			{
				this.Insert(mappedIndex, newItem);
			}
			else if (!newItemIsInFilteredCollection && oldItemIsInFilteredCollection)
			{
				this.RemoveAt(mappedIndex);
			}
			else if (newItemIsInFilteredCollection && oldItemIsInFilteredCollection)
			{
				this.ReplaceWrapper(mappedIndex, newItem);
			}
		}

		/// <summary>
		/// Handles <see cref="NotifyCollectionChangedWrapper{T}.SourceCollectionChanged"/> events.
		/// </summary>
		protected override void OnClear()
		{
			if (this.WrappersCount != 0)
			{
				this.Clear();
			}
		}

		/// <summary>
		/// Gets the source collection items that the newly created wrapper collection should wrap.
		/// </summary>
		/// <returns>
		/// A set of all source collection items that the newly created wrapper collection should wrap.
		/// </returns>
		protected override IEnumerable<object> GetInitialItems()
		{
			IEnumerable filteredElements = this.Filter(this.SourceCollection);
			return filteredElements.Cast<object>();
		}



		/// <summary>
		/// Gets a value indicating whether the specified object is part of the <see cref="SelfFilteringObservableCollection"/> instance.
		/// </summary>
		/// <param name="item">The object to test.</param>
		/// <returns>
		/// <c>true</c> if the item should be part of the <see cref="SelfFilteringObservableCollection"/>; 
		/// <c>false</c> otherwise.
		/// </returns>
		private bool IsItemInFilteredCollection(object item)
		{
			// The filter runs on a one-item sequence, so it has to judge each item alone; a filter
			// that depends on neighbours or counts gives different answers here than over the
			// whole source.
			IEnumerable filteredResources = this.Filter(new[] { item });
			IEnumerator enumerator = filteredResources.GetEnumerator();
			return enumerator.MoveNext();
		}

		/// <summary>
		/// Gets the index of the specified wrapper collection item in the
		/// underlying source collection.
		/// </summary>
		/// <param name="sourceCollectionIndex">
		/// The index of the item whose mapped index to return.
		/// </param>
		/// <returns>
		/// The mapped index of the specified item.
		/// </returns>
		private int MapIndex(int sourceCollectionIndex)
		{
			// Mapping walks the source and re-runs the filter on every change, so the cost grows
			// with the index.
			IEnumerable<object> sourceElementsBefore = this.SourceCollection.Cast<object>().Take(sourceCollectionIndex);
			IEnumerable filteredElementsBefore = this.Filter(sourceElementsBefore);
			return filteredElementsBefore.Cast<object>().Count();
		}

		/// <summary>
		/// Filters a sequence of items using the <see cref="FilterFunc"/> property.
		/// </summary>
		/// <param name="sourceItems">The source sequence of items.</param>
		/// <returns>The filtered sequence of items.</returns>
		private IEnumerable Filter(IEnumerable sourceItems)
		{
			if (this.filterFunc == null)
			{
				// With no filter, every source item is kept and indices map one to one.
				return sourceItems;
			}

			IEnumerable filteredItems = this.filterFunc(sourceItems);
			if (filteredItems == null)
			{
				// Consider null as an empty IEnumerable.
				filteredItems = Enumerable.Empty<object>();
			}
			return filteredItems;
		}

		/// <summary>
		/// Handles <see cref="FilterFunc"/> assignments.
		/// </summary>
		private void HandleFilterFunctionChanged()
		{
			// Before the first build there is nothing to diff, so the whole wrapper list is built
			// from the current filter.
			if (!this.CollectionInitialized)
			{
				// The wrapper collection does not exist yet, so create it now.
				this.CreateWrapperCollection();
				return;
			}

			// Update the existing wrapper collection.
			IEnumerable freshlyFilteredItems = this.Filter(this.SourceCollection);
			int wrapperIndex = 0;
			foreach (object item in freshlyFilteredItems)
			{
				// Check whether that item already exists.
				int actualIndex = -1;  // Not found.
				if (wrapperIndex < this.WrappersCount)
				{
					// The search starts at wrapperIndex, so only items not yet matched can be
					// found again; a duplicate item matches its next later copy.
					actualIndex = this.IndexOf(item, wrapperIndex);
				}

				if (actualIndex == -1)
				{
					// The item has been inserted into the underlying source collection.
					this.Insert(wrapperIndex, item);
					wrapperIndex++;
				}
				else
				{
					// Remove all non-matching items.
					for (int i = 0; i < actualIndex - wrapperIndex; i++)
					{
						this.RemoveAt(wrapperIndex);
					}

					wrapperIndex++;
				}
			}

			// Remove all remaining items.
			while (wrapperIndex < this.WrappersCount)
			{
				this.RemoveAt(wrapperIndex);
			}
		}
	}
}
