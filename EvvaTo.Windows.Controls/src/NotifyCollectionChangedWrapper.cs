using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// Base class that wraps another collection and displays events from the
    /// INotifyCollectionChanged interface.
    /// </summary>
    /// <typeparam name="T">Items used in the collection</typeparam>
    internal abstract class NotifyCollectionChangedWrapper<T> : INotifyCollectionChanged, IEnumerable<T>, IEnumerable, IEventHandler<NotifyCollectionChangedEventArgs>
    {
        // The collection being wrapped.
        private readonly IEnumerable sourceCollection;

        // The collection the wrapper adds events to.
        private List<T> wrapperCollection;

        // An listener that can subscribe to CollectionChanged events; null if not subscribed.
        private IEventListener<INotifyCollectionChanged, NotifyCollectionChangedEventArgs> collectionChangedListener;

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedWrapper class.
        /// </summary>
        /// <param name="sourceCollection">The source collection</param>
        public NotifyCollectionChangedWrapper(IEnumerable sourceCollection)
        {
            if (sourceCollection == null)
            {
                throw new ArgumentNullException("sourceCollection");
            }

            this.sourceCollection = sourceCollection;
        }

        #region CollectionChanged event

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the wrapped collection.
        /// </summary>
        public IEnumerable SourceCollection
        {
            get { return this.sourceCollection; }
        }

        /// <summary>
        /// Gets a value indicaing if the collection has been initialized.
        /// </summary>
        protected bool CollectionInitialized
        {
            get { return this.wrapperCollection != null; }
        }

        /// <summary>
        /// Gets the number of wrapped items currently contained in the wrapper collection.
        /// </summary>
        protected int WrappersCount
        {
            get
            {
                if (!CollectionInitialized)
                {
                    throw new InvalidOperationException("The wrapper collection is not initialized.");
                }

                return this.wrapperCollection.Count;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the collection to the specified listener to ensure that only a single place
        /// holds a reference to the wrapped collection and not both this wrapper and the source collection.
        /// Then connect the listener to the SourceCollection.CollectionChanged event to discover at which
        /// positions exactly the real collection is updated.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "INotifyCollectionChanged", Justification = "It's the name of the interface.")]
        public void AttachToSourceCollection(IEventListener<INotifyCollectionChanged, NotifyCollectionChangedEventArgs> listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            // Only sources that announce their own changes can be followed; a plain IEnumerable
            // can still be wrapped and enumerated but cannot be attached.
            INotifyCollectionChanged source = this.sourceCollection as INotifyCollectionChanged;
            if (source == null)
            {
                throw new InvalidOperationException
                      ("You can only attach to the source collection if it implements "
                      + "the System.Collections.Specialized.INotifyCollectionChanged interface.");
            }
            // Attaching twice would subscribe twice and apply every change two times; detaching
            // first keeps at most one listener active.
            DetachFromSourceCollection();

            if (!CollectionInitialized)
            {
                // The snapshot is taken before the listener is hooked up, so later change indexes
                // refer to a list that already matches the source.
                CreateWrapperCollection();
            }

            OnAttaching();
            this.collectionChangedListener = listener;
            // The listener, not the source, holds the link back to this wrapper, so the source
            // keeps no direct reference that would keep the wrapper alive.
            this.collectionChangedListener.Attach(source, this);
            OnAttached();
        }

        /// <summary>
        /// Disconnect the listener from the SourceCollection.CollectionChanged event.
        /// </summary>
        public void DetachFromSourceCollection()
        {
            // Safe to call when not attached; AttachToSourceCollection depends on this when it
            // calls it before every attach.
            if (this.collectionChangedListener == null)
            {
                return;
            }

            OnDetaching();
            this.collectionChangedListener.Detach();
            this.collectionChangedListener = null;
            OnDetached();
        }

        /// <summary>
        /// Gets the enumerator of the wrapper list.
        /// </summary>
        /// <returns>The enumerator of the wrapper list</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration builds the snapshot lazily, so a wrapper that is never attached still
            // lists the source items.
            if (!CollectionInitialized)
            {
                CreateWrapperCollection();
            }
            return this.wrapperCollection.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator of the wrapper collection.
        /// </summary>
        /// <returns>The enumerator of the wrapper collection</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Handles an event.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        void IEventHandler<NotifyCollectionChangedEventArgs>.HandleEvent(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Each event is taken as a change to a single item: only index 0 of NewItems and
            // OldItems is passed on. Move is passed on as a remove at the old index and an add at
            // the new one, so the wrapper order follows the source.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    OnRemove(e.OldItems[0], e.OldStartingIndex);
                    OnAdd(e.NewItems[0], e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Add:
                    OnAdd(e.NewItems[0], e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    OnRemove(e.OldItems[0], e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    OnReplace(e.NewItems[0], e.OldItems[0], e.NewStartingIndex);
                    break;
                // Reset carries no items, so the subclass rebuilds or clears on its own.
                case NotifyCollectionChangedAction.Reset:
                    OnClear();
                    break;
            }
        }

        /// <summary>
        /// Raises a CollectionChanged event.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        /// <summary>
        /// Called when the collection is being attached to its source.
        /// </summary>
        protected virtual void OnAttaching()
        {
        }

        /// <summary>
        /// Called then the collection has been attached to its source.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called when the collection is being detached from its source.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Called then the collection has been detached from its source.
        /// </summary>
        protected virtual void OnDetached()
        {
        }

        /// <summary>
        /// Inserts a wrapper into the wrapper collection.
        /// </summary>
        /// <param name="index">The index to insert at</param>
        /// <param name="wrapper">The wrapper to insert</param>
        protected void Insert(int index, T wrapper)
        {
            // Insert, RemoveAt, ReplaceWrapper and Clear assume the list exists; called before it
            // is created they throw NullReferenceException rather than the
            // InvalidOperationException used by IndexOf.
            this.wrapperCollection.Insert(index, wrapper);
            // The raised event uses the same index as the change to the wrapper list, so listeners
            // can mirror it position for position.
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, wrapper, index));
        }

        /// <summary>
        /// Removes a wrapper from the wrapper collection.
        /// </summary>
        /// <param name="index">The index to remove at</param>
        protected void RemoveAt(int index)
        {
            // The old wrapper is read before removal so the Remove event can carry it.
            T wrapper = this.wrapperCollection[index];
            this.wrapperCollection.RemoveAt(index);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, wrapper, index));
        }

        /// <summary>
        /// Replaces a wrapper in the wrapper collection.
        /// </summary>
        /// <param name="index">The index to replace at</param>
        /// <param name="newWrapper">The wrapper to replace with</param>
        protected void ReplaceWrapper(int index, T newWrapper)
        {
            // A remove then an insert at the same index keeps the list length; for index 2 in five
            // items the new wrapper lands at 2 and one Replace event is raised, not two.
            T oldWrapper = this.wrapperCollection[index];
            this.wrapperCollection.RemoveAt(index);
            this.wrapperCollection.Insert(index, newWrapper);

            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newWrapper, oldWrapper, index));
        }

        /// <summary>
        /// Gets the index of an item in the wrapper collection.
        /// </summary>
        /// <param name="item">The item to find</param>
        /// <param name="startingIndex">The index to start searching at</param>
        /// <returns>The index of the item</returns>
        protected int IndexOf(T item, int startingIndex)
        {
            // Unlike GetEnumerator this does not build the list on demand, so subclasses must
            // attach or enumerate first.
            if (!CollectionInitialized)
            {
                throw new InvalidOperationException("The wrapper collection is not initialized.");
            }

            return this.wrapperCollection.IndexOf(item, startingIndex);
        }

        /// <summary>
        /// Clears the wrapper collection.
        /// </summary>
        protected void Clear()
        {
            this.wrapperCollection.Clear();
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Wraps the initial items of the source collection.
        /// </summary>
        protected void CreateWrapperCollection()
        {
            // Creating the list a second time would throw away wrappers that subclasses track by
            // index, so a repeat call is refused.
            if (CollectionInitialized)
            {
                throw new InvalidOperationException("The collection is already initialized.");
            }

            IEnumerable<T> initialItems = GetInitialItems();
            // Copied into a new list, so it does not change when GetInitialItems' sequence changes
            // afterwards.
            this.wrapperCollection = new List<T>(initialItems);
        }

        /// <summary>
        /// Wraps the initial items of the source collection.
        /// </summary>
        /// <returns>List containing the initial items</returns>
        protected abstract IEnumerable<T> GetInitialItems();

        /// <summary>
        /// Called when an item is added to the collection being
        /// wrapped. Use this method to add a wrapper in the same
        /// index as the one in the collection being wrapped.
        /// </summary>
        /// <param name="item">Added item</param>
        /// <param name="index">Index of the new item</param>
        protected abstract void OnAdd(object item, int index);

        /// <summary>
        /// Called when an item is removed from the collection being
        /// wrapped. Use this method to remove a wrapper in the same
        /// index as the one in the collection being wrapped.
        /// </summary>
        /// <param name="item">Removed item</param>
        /// <param name="index">Index of the removed item</param>
        protected abstract void OnRemove(object item, int index);

        /// <summary>
        /// Called when an item is replaced in the collection being
        /// wrapped. Use this method to replace a wrapper in the same
        /// index as the one in the collection being wrapped.
        /// </summary>
        /// <param name="newItem">Inserted item</param>
        /// <param name="oldItem">Removed item</param>
        /// <param name="index">Index of the replaced items</param>
        protected abstract void OnReplace(object newItem, object oldItem, int index);

        /// <summary>
        /// Called when the collection being wrapped is cleared.
        /// Use this method to clear your wrapper collection.
        /// </summary>
        protected abstract void OnClear();

        #endregion
    }
}
