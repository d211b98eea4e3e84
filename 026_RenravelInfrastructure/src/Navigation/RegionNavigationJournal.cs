namespace Renravel.Infrastructure.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Prism.Regions;

    using Renravel.Common;

    /// <summary>
    /// This class is used to implement a navigation history to allow shells to support navigation back and forward.
    /// </summary>
    public class RegionNavigationJournal : INavigationJournal, IRegionNavigationJournal
    {
        /// <summary>
        /// The list of items in the journal.
        /// </summary>
        private readonly LinkedList<IRegionNavigationJournalEntry> navigationJournal;

        /// <summary>
        /// The node of the current journal entry.
        /// </summary>
        private LinkedListNode<IRegionNavigationJournalEntry> currentNavigationJournalNode;

        /// <summary>
        /// A flag indicating that the journal is in the process of recording a navigation, meaning that there should not be any more navigation requests.
        /// </summary>
        private bool isRecording;

        /// <summary>
        /// The navigation target to use when going forward or backward in the journal.
        /// </summary>
        private INavigateAsync navigationTarget;

        /// <summary>
        /// The default action to call when navigation has completed.
        /// </summary>
        private Action<NavigationResult> defaultNavigationResultAction;

        /// <summary>
        /// Constructs a new, empty journal.
        /// </summary>
        public RegionNavigationJournal()
        {
            // The journal starts empty with no current node, so CanGoBack and CanGoForward stay
            // false until the first RecordNavigation.
            this.navigationJournal = new LinkedList<IRegionNavigationJournalEntry>();
        }

        /// <summary>
        /// Gets or sets the target that will be used to navigate.
        /// </summary>
        public INavigateAsync NavigationTarget
        {
            get
            {
                return this.navigationTarget;
            }
            set
            {
                this.navigationTarget = value;
            }
        }

        /// <summary>
        /// Gets or sets the default action to call when navigation has completed.
        /// </summary>
        public Action<NavigationResult> DefaultNavigationResultAction
        {
            get
            {
                return this.defaultNavigationResultAction;
            }
            set
            {
                this.defaultNavigationResultAction = value;
            }
        }

        /// <summary>
        /// An ordered list representing the session's journal.
        /// </summary>
        public ReadOnlyCollection<IRegionNavigationJournalEntry> NavigationJournal
        {
            get
            {
                // Returns a snapshot copy. Later changes to the journal do not appear in a
                // collection already handed out.
                return new ReadOnlyCollection<IRegionNavigationJournalEntry>(this.navigationJournal.ToList());
            }
        }

        /// <summary>
        /// The current journal entry.
        /// </summary>
        public IRegionNavigationJournalEntry CurrentEntry
        {
            get
            {
                return this.currentNavigationJournalNode == null ? null : this.currentNavigationJournalNode.Value;
            }
        }

        /// <summary>
        /// Whether there is a prior journal entry than the current one.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return this.currentNavigationJournalNode != null && this.currentNavigationJournalNode.Previous != null;
            }
        }

        /// <summary>
        /// Whether there is a later journal entry than the current one.
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                return this.currentNavigationJournalNode != null && this.currentNavigationJournalNode.Next != null;
            }
        }

        /// <summary>
        /// Navigates one journal entry back if possible.
        /// </summary>
        public void GoBack()
        {
            try
            {
                this.DoGoBack(null);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating backward");
                throw;
            }           
        }

        /// <summary>
        /// Navigates one journal entry forward if possible.
        /// </summary>
        public void GoForward()
        {
            try
            {
                this.DoGoForward(null);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating forward");
                throw;
            }           
        }

        /// <summary>
        /// Stores a navigation event entry at the end of the journal to allow navigation back to it later.
        /// </summary>
        /// <param name="entry">The navigation event to record.</param>
        /// <param name="persistInHistory">Whether the event should be maintained in the history.</param>
        public void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory)
        {
            try 
            { 
                 // If recording is in progress, all bets are off on what the state should be.
                 // don't record it as a new navigation, otherwise it would destroy the intended history.
                 if (this.isRecording) { return; }
                
                // The node stays null when the entry's URI matches the current one, so the current
                // position is left as it is.
                LinkedListNode<IRegionNavigationJournalEntry> node = null;
                
                // If there is no current entry, then it must be the first one in the journal.
                if (this.currentNavigationJournalNode == null)
                {
                    // Reached only when there is no current node, that is on an empty or cleared
                    // journal.
                    node = this.navigationJournal.AddFirst(entry);
                }
                else
                {
                    // If the entry is already the current position in the journal, don't do anything.
                    if (!this.TrackedNavigationEquals(this.currentNavigationJournalNode.Value, entry))
                    {
                        // otherwise, first remove any prior occurrences of the same item
                        this.RemovePriorJournalEntryRefs(entry);
                        
                        // then add this as a new navigation event.
                        node = this.navigationJournal.AddAfter(this.currentNavigationJournalNode, entry);
                    }
                }

                // The new node sits right after the current one. Any later entries remain after it
                // rather than being discarded, and only a newly added node becomes current.
                if (node != null) 
                { 
                    this.currentNavigationJournalNode = node;
                }   
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating backward");
                throw;
            }            
        }

        /// <summary>
        /// Clears the navigation journal.
        /// </summary>
        public void Clear()
        {
            try 
            { 
                // The current node is reset along with the list, so CurrentEntry reports null and
                // both CanGo properties report false afterwards.
                this.currentNavigationJournalNode = null;
                this.navigationJournal.Clear();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "clearing the navigation journal");
                throw;
            }           
        }

        /// <summary>
        /// Removes the navigation journal entry for the supplied URI from the navigation journal.
        /// If the entry is the current entry, navigates away from the current entry so it can be removed from the journal.
        /// </summary>
        /// <param name="entryUri">The URI of the journal entry to remove.</param>
        public void RemoveEntry(Uri entryUri)
        {
            try
            {
                // This calls the private entry-to-URI overload, not object.Equals.
                if (this.currentNavigationJournalNode != null && this.Equals(this.currentNavigationJournalNode.Value, entryUri))
                {
                    // The node is captured before navigating, because the navigation callback
                    // moves the current node away from it.
                    var journalItemToClear = this.currentNavigationJournalNode;
                    
                    if (this.CanGoBack)
                    {
                        NavigationService.Current.RaiseNavigationStarting(NavigationDirection.Backward);
                        // Removal happens inside the navigation callback. If the target never
                        // reports a result with a value, the entry stays in the journal.
                        this.DoGoBack(() =>
                            {
                                if (this.navigationJournal.Contains(journalItemToClear.Value))
                                {
                                    this.navigationJournal.Remove(journalItemToClear);
                                }
                            });                        
                    }
                    else if (this.CanGoForward)
                    {
                        NavigationService.Current.RaiseNavigationStarting(NavigationDirection.Forward);
                        this.DoGoForward(() =>
                            {
                                if (this.navigationJournal.Contains(journalItemToClear.Value))
                                {
                                    this.navigationJournal.Remove(journalItemToClear);
                                }
                            });                        
                    }
                    else 
                    { 
                        // This was the only entry, so clearing leaves the journal empty.
                        this.Clear(); 
                    }
                }
                else
                {
                    // Remove any journal entries with source URI equal to navigationUri.
                    var node = this.GetPriorJournalEntryRefByUri(entryUri);
                    if (node != null)
                    {
                        this.navigationJournal.Remove(node);
                    }
                }
            }
            catch (Exception e)
            {
                // The conversion is wrapped so that a failure while formatting the URI cannot
                // replace the exception being logged.
                var entryUriString = ExceptionLogger.Try(() => Convert.ToString(entryUri));
                ExceptionLogger.LogException(e, "clearing removing the navigation journal entry for URI [{0}]", entryUriString);
                throw;
            }          
        }

        /// <summary>
        /// Tests two URIs for equality.
        /// </summary>
        /// <param name="entry">The navigation event to match.</param>
        /// <param name="navigationUri">The URI to match against.</param>
        /// <returns>Whether the URI associated with the supplied navigation event matches the navigation URI.</returns>
        private bool Equals(IRegionNavigationJournalEntry entry, Uri navigationUri)
        {
            return this.UriEquals(entry.Uri, navigationUri);
        }

        /// <summary>
        /// Tests the URIs of two navigation events for equality.
        /// </summary>
        /// <param name="entry">The navigation event to match.</param>
        /// <param name="other">The other navigation event.</param>
        /// <returns>Whether the URI associated with the first navigation event matches the second.</returns>
        private bool TrackedNavigationEquals(IRegionNavigationJournalEntry entry, IRegionNavigationJournalEntry other)
        {
            return this.UriEquals(entry.Uri, other.Uri);
        }

        /// <summary>
        /// Test the equality of two URIs.
        /// </summary>
        /// <param name="uri">The first URI.</param>
        /// <param name="other">The second URI.</param>
        /// <returns>Whether the two URIs are equal.</returns>
        private bool UriEquals(Uri uri, Uri other)
        {
            // Uri overloads ==, so this compares by value. Two Uri instances built from the same
            // string are equal, and two nulls are equal.
            return uri == other;
        }

        /// <summary>
        /// Goes backward one journal entry by navigating.
        /// </summary>
        /// <param name="afterNavigation">An optional action to perform after navigating.</param>
        private void DoGoBack(Action afterNavigation)
        {
            if (!this.CanGoBack) return;

            if (this.currentNavigationJournalNode != null && this.currentNavigationJournalNode.Previous != null)
            {
                var node = this.currentNavigationJournalNode.Previous;
                var entry = node.Value;

                bool navigationStateChanged = false;

                // Start the navigation process.
                this.RequestNavigate(entry, result  =>
                    {
                        // This guard makes the callback act at most once, even if the target
                        // reports completion more than once.
                        if (!navigationStateChanged)
                        {
                            // Execute action required after navigation
                            if (afterNavigation != null)
                            {
                                afterNavigation();
                            }

                            // set the new current entry even if the navigation was aborted.
                            this.currentNavigationJournalNode = node;

                            navigationStateChanged = true;
                        }
                    });
            }
        }

        /// <summary>
        /// Goes forward one journal entry by navigating.
        /// </summary>
        /// <param name="afterNavigation">An optional action to perform after navigating.</param>
        private void DoGoForward(Action afterNavigation)
        {
            if (!this.CanGoForward) return;

            if (this.currentNavigationJournalNode != null && this.currentNavigationJournalNode.Next != null)
            {               
                var node = this.currentNavigationJournalNode.Next;
                var entry = node.Value;

                // Start the navigation process.
                this.RequestNavigate(entry, result =>
                        {
                            // Execute action required after navigation.
                            if (afterNavigation != null)
                            {
                                afterNavigation();
                            }

                            // set the new current entry even if the navigation was aborted.
                            this.currentNavigationJournalNode = node;
                        });
            }
        }

        /// <summary>
        /// Gets the journal entry among prior entries, matching the supplied source URI.
        /// </summary>
        /// <param name="uri">The URI to match among prior entries.</param>
        /// <returns>The entry with a source URI that matches the supplied source URI, or null if no match was found.</returns>
        private LinkedListNode<IRegionNavigationJournalEntry> GetPriorJournalEntryRefByUri(Uri uri)
        {
            LinkedListNode<IRegionNavigationJournalEntry> priorEntry = null;
            for (var node = this.navigationJournal.First; node != null; node = node.Next)
            {
                if (this.Equals(node.Value, uri))
                {
                    priorEntry = node;
                    break;
                }               
            }

            return priorEntry;
        }

        /// <summary>
        /// Invokes the Prism navigation service to navigate to the supplied entry's URI.
        /// </summary>
        /// <param name="entry">The entry to navigate.</param>
        /// <param name="afterNavigate">The action to perform once navigation has completed.</param>
        private void RequestNavigate(IRegionNavigationJournalEntry entry, Action<bool> afterNavigate)
        {
            // The flag is set before the request so that RecordNavigation calls raised by this
            // navigation are ignored and do not rewrite the history. It is cleared only when a
            // result with a value arrives.
            this.isRecording = true;
            this.NavigationTarget.RequestNavigate(entry.Uri, result =>
                {
                    // A result without a value is skipped and leaves isRecording set, so
                    // recordings stay ignored until a later result arrives.
                    if (!result.Result.HasValue) { return; }
                    try 
                    {
                        // afterNavigate runs first, so the current node has already moved when
                        // DefaultNavigationResultAction sees the result.
                        afterNavigate(result.Result.Value);

                        if (this.DefaultNavigationResultAction != null)
                        {
                            this.DefaultNavigationResultAction(result);
                        }                        
                    }
                    finally
                    {
                        this.isRecording = false;
                    }
                });
        }

        /// <summary>
        /// Removes the prior instance of the nav event source URI from the journal.
        /// </summary>
        /// <param name="entry">The navigation event to match for removal.</param>
        private void RemovePriorJournalEntryRefs(IRegionNavigationJournalEntry entry)
        {
            // Stops at the first match. Since each recording removes an earlier match first, the
            // journal holds at most one entry per URI.
            for (var node = this.navigationJournal.First; node != null; node = node.Next)
            {
                if (this.TrackedNavigationEquals(node.Value, entry))
                {
                    this.navigationJournal.Remove(node);
                    break;
                }
            }
        }
    }
}
