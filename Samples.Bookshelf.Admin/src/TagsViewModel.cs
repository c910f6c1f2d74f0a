using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Samples.Bookshelf.Admin.DataServices;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// ViewModel for the tags control used on the book page.
    /// </summary>
    public class TagsViewModel : ViewModelBase
    {
        /// <summary>
        /// The <see cref="AvailableTags" /> property's name.
        /// </summary>
        public const string AvailableTagsPropertyName = "AvailableTags";

        /// <summary>
        /// The <see cref="SelectedTags" /> property's name.
        /// </summary>
        public const string SelectedTagsPropertyName = "SelectedTags";

        /// <summary>
        /// The <see cref="CurrentTag" /> property's name.
        /// </summary>
        public const string CurrentTagPropertyName = "CurrentTag";

        private readonly IDataContext dataContext;

        private ObservableCollection<string> availableTags;
        private ObservableCollection<string> selectedTags;
        private string currentTag;
        /// <summary>
        /// Names typed by the user that were not in the shared list; they stay here until
        /// AddNewTagsToDataContext hands them to the data context, and each appears at most once.
        /// </summary>
        private readonly List<string> newTags = new List<string>();

        /// <summary>
        /// Initializes a new instance of the TagsViewModel class.
        /// </summary>
        public TagsViewModel(IDataContext dataContext)
        {
            this.dataContext = dataContext;
            AddTagCommand = new RelayCommand(AddTag);
            RemoveTagCommand = new RelayCommand<string>(RemoveTag);
            // SelectedTags starts as an empty collection, but AvailableTags stays null until
            // Refresh runs, and AddTag and RemoveTag do nothing while it is null.
            selectedTags = new ObservableCollection<string>();
        }

        /// <summary>
        /// Gets the AvailableTags property.
        /// </summary>
        public ObservableCollection<string> AvailableTags
        {
            get
            {
                return availableTags;
            }

            private set
            {
                if (availableTags == value)
                {
                    return;
                }

                availableTags = value;
                RaisePropertyChanged(AvailableTagsPropertyName);
            }
        }

        /// <summary>
        /// Gets the SelectedTags property.
        /// </summary>
        public ObservableCollection<string> SelectedTags
        {
            get
            {
                return selectedTags;
            }

            set
            {
                if (selectedTags == value)
                {
                    return;
                }

                selectedTags = value;
                RaisePropertyChanged(SelectedTagsPropertyName);
            }
        }

        /// <summary>
        /// Gets the CurrentTag property.
        /// </summary>
        public string CurrentTag
        {
            get
            {
                return currentTag;
            }

            set
            {
                if (currentTag == value)
                {
                    return;
                }

                currentTag = value;
                RaisePropertyChanged(CurrentTagPropertyName);
            }
        }

        /// <summary>
        /// Gets the command that adds <see cref="CurrentTag" /> to the
        /// collection of <see cref="SelectedTags" />.
        /// </summary>
        public System.Windows.Input.ICommand AddTagCommand { get; private set; }

        /// <summary>
        /// Gets the command that removes the specified tag from the
        /// collection of <see cref="SelectedTags" />.
        /// </summary>
        public System.Windows.Input.ICommand RemoveTagCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether custom tags can be
        /// added.
        /// </summary>
        public bool EnableCustomTags { get; set; }

        /// <summary>
        /// Loads the available and selected tags.
        /// </summary>
        public void Load()
        {
            // Clearing here drops the selection without returning those tags to AvailableTags;
            // RefreshTags then adds every cached tag that is not already listed.
            SelectedTags.Clear();
            Refresh();
        }

        /// <summary>
        /// Refreshes the available tags.
        /// </summary>
        public void Refresh()
        {
            if (AvailableTags == null)
            {
                AvailableTags = new ObservableCollection<string>();
            }

            if (dataContext.TagsLoaded)
            {
                // If tags have been loaded already, use the cached tags.
                RefreshTags();
            }
            else
            {
                EventHandler loadTagsCompleted = null;
                // The handler detaches itself on its first call, so each Refresh reacts to only
                // one completion and repeated calls do not pile up handlers.
                loadTagsCompleted = (s, e) =>
                {
                    dataContext.LoadTagsCompleted -= loadTagsCompleted;
                    RefreshTags();
                };
                dataContext.LoadTagsCompleted += loadTagsCompleted;
                // The handler is attached before the load starts so that a completion raised
                // during this call is not missed.
                dataContext.LoadTagsAsync();
            }
        }

        /// <summary>
        /// Loads selected tags from a comma-separated string.
        /// </summary>
        public void LoadSelectedTags(string bookTags)
        {
            ClearSelectedTags();

            if (string.IsNullOrWhiteSpace(bookTags))
            {
                return;
            }

            // Each piece is passed on without its surrounding spaces, so "a, b" gives the tags "a"
            // and "b". Empty or whitespace pieces are then skipped by AddTag.
            string[] tags = bookTags.Split(',');
            foreach (string tag in tags)
            {
                AddTag(tag.Trim());
            }
        }

        /// <summary>
        /// Hands each custom tag to the data context once, then forgets it, so calling this again
        /// without new tags adds nothing.
        /// </summary>
        public void AddNewTagsToDataContext()
        {
            foreach (var tag in newTags)
            {
                dataContext.AddTag(new Tag { TagName = tag });
            }

            newTags.Clear();
        }

        public void ClearSelectedTags()
        {
            // RemoveTag takes the tag out of SelectedTags, so the loop always reads index 0. If
            // AvailableTags is still null, RemoveTag returns without removing anything and this
            // loop never ends.
            while (SelectedTags.Count > 0)
            {
                var tag = SelectedTags[0];
                RemoveTag(tag);
            }
        }

        private void RefreshTags()
        {
            Debug.Assert(AvailableTags != null, "This method should only be called for non-null available tags collection.");

            // Tags come from the data context's cache, so this must run only after the tags have
            // loaded.
            IEnumerable<string> tags = dataContext.Tags.Select(tag => tag.TagName);

            // If a tag is available or selected, don't add it to the available list.
            // Otherwise, add it to the available list.
            foreach (var tag in tags)
            {
                if (!AvailableTags.Contains(tag) &&
                    !SelectedTags.Contains(tag))
                {
                    AvailableTags.Add(tag);
                }
            }
        }

        private void AddTag()
        {
            AddTag(currentTag);
            // Clearing the text box after adding lets the next tag be typed straight away.
            CurrentTag = string.Empty;
        }

        private void AddTag(string tag)
        {
            if (availableTags == null ||
                string.IsNullOrWhiteSpace(tag))
            {
                // Null, empty and whitespace-only tags are ignored, as is any tag while
                // AvailableTags has not been created yet.
                return;
            }

            // Only proceed if the new tag is in the available list OR
            // we have enabled custom tags
            if (!EnableCustomTags &&
                !availableTags.Contains(tag))
            {
                return;
            }


            // Tags in the available tag list can be added back to the selected tags list
            if (availableTags.Contains(tag))
            {
                // A shared tag moves from the available list to the selected list, so it is never
                // in both.
                availableTags.Remove(tag);
            }
            // Otherwise, verify if this tag was previously selected
            // (if it's been previously selected it'll be in our "newTags" list)
            // if it is a new tag, add it to the newTags list
            // (the next time save is hit, it will be checked against the newTags
            // and if found, it will be saved to the database)
            else if (!newTags.Contains(tag))
            {
                newTags.Add(tag);
            }

            // Adding a tag that is already selected leaves the list unchanged, which guards
            // against duplicates, for example from "a,a".
            if (!selectedTags.Contains(tag))
            {
                selectedTags.Add(tag);
            }
        }

        private void RemoveTag(string tag)
        {
            if (availableTags == null)
            {
                return;
            }

            // Tags are never deleted from the database; they can only be
            // added back to the list of available tags.
            availableTags.Add(tag);
            // RemoveTag adds the tag to AvailableTags without checking first, so a tag typed in by
            // the user also shows up in the available list once it is removed.
            selectedTags.Remove(tag);
        }
    }
}
