/*
 * Renders one row of a draggable, sortable list and rebinds it to whichever item it is given. The
 * constructor builds a fixed tree of controls: a draggable container holding a track container,
 * which in turn holds a checkbox, a sort handle and an inner container hosting a factory-made
 * inner control. SetItem pushes the item's selection, sorting state, group parity and display type
 * into CSS classes and the inner control. It then re-applies the spinner from the delete flag.
 * SetEditMode and ShowSpinner act only once SetItem has supplied an item. Dispose also clears the
 * child references, so the null-guarded paths skip them afterwards.
 */
using System;
using CyreTro.Org;
using CyreTro.Os.App;
using CyreTro.Runner.Framework;
using ohOs;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Providers;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views.CommonView
{
    public class QueueListItemPresetView<T> : IQueueListItemPresetView<T>
    {
        /// <summary>
        /// Tab handlers whose factories create every child control in CreateControls.
        /// </summary>
        readonly TabHandlers iHandlers;

        JDraggableContainer iContainer;
        IContainerControl iPlayinfo;
        IDraggableListItem<T> iMediaPresetWrapper;
        JCheckBox iCheckbox;
        SpinnerWidget iSpinner;
        /// <summary>
        /// Read back by SetItem, so a row rebound while a delete is pending shows the spinner
        /// again; it also makes the Selected setter ignore writes.
        /// </summary>
        Boolean iDeleteInProgress = false;

        JContainer iTrackContainer;
        JContainer iInnerContainer;
        IContainerControl iDragBoundsContainer;

        JButton iSortHandle;

        DisposeHandler iDisposeHandler;

        readonly Func<IInnerControl<T>> iInnerControlFactory;
        IInnerControl<T> iInnerControl;

        /// <summary>
        /// Kept so SetItem can hand the current mode to the inner control after binding a new item.
        /// </summary>
        Boolean iEditMode = false;
        AppTab iAppTab;

        /// <summary>
        /// Both iHandlers and iAppTab must be assigned before CreateControls runs, because it
        /// builds controls through the handlers and reads the platform from the tab.
        /// </summary>
        public QueueListItemPresetView(AppTab aAppTab, IContainerControl aDragBoundsContainer, Func<IInnerControl<T>> aInnerControlFactory)
        {
            iDragBoundsContainer = aDragBoundsContainer;
            iInnerControlFactory = aInnerControlFactory;
            iAppTab = aAppTab;


            iHandlers = aAppTab.TabHandler;

            iDisposeHandler = new DisposeHandler();
            CreateControls();
        }

        /// <summary>
        /// Before SetItem has run this does nothing, and the requested mode is not even stored.
        /// Turning edit mode on shows the checkbox with the item's selection and shows the sort
        /// handle; turning it off hides both.
        /// </summary>
        public void SetEditMode(bool aEditMode)
        {
            if (iMediaPresetWrapper != null)
            {
                iEditMode = aEditMode;

                if (aEditMode)
                {
                    iCheckbox.Visible = aEditMode;
                    iCheckbox.Toggled = iMediaPresetWrapper.Selected;
                    iSortHandle.Visible = aEditMode;
                    iContainer.AddClass("view-playlist-editmode common-text");

                    // Undoes the handle part of DisableSort each time edit mode is entered.
                    iSortHandle.Disabled = false;
                }
                else
                {
                    if (iCheckbox != null)
                    {
                        iCheckbox.Visible = false;
                    }

                    if (iSortHandle != null)
                    {
                        iSortHandle.Visible = false;
                    }

                    iContainer.RemoveClass("view-playlist-editmode common-text");
                }

                if (iInnerControl != null)
                {
                    iInnerControl.EditMode = iEditMode;
                }
            }
        }

        /// <summary>
        /// Dims and disables the checkbox along with the sort handle, the same state
        /// ShowSpinner(true, …) applies.
        /// </summary>
        public void DisableSort()
        {
            iSortHandle.Disabled = true;

            if (iCheckbox != null)
            {
                iCheckbox.AddClass("common-dim");
                iCheckbox.Disabled = true;
            }
        }

        /// <summary>
        /// Only the first show creates a spinner, so repeated show calls keep a single instance at
        /// index 0 of the track container, ahead of the checkbox. Hiding removes the spinner and
        /// re-enables the checkbox even if no spinner existed.
        /// </summary>
        public void ShowSpinner(Boolean aShow, Boolean aDeleting, Boolean aShowHeaderSpinner)
        {
            if (iMediaPresetWrapper != null)
            {
                if (aShow)
                {
                    if (iSpinner == null)
                    {
                        iSpinner = new SpinnerWidget(iHandlers, "spinner-sm checkbox-spinner", false);
                        iTrackContainer.Insert(iSpinner, 0);

                        if (iCheckbox != null)
                        {
                            iCheckbox.AddClass("common-dim");
                            iCheckbox.Disabled = true;
                        }
                    }
                }
                else
                {
                    if (iSpinner != null)
                    {
                        Helper.FindAndRemoveChild(iTrackContainer, iSpinner);
                        iSpinner = null;
                    }

                    if (iCheckbox != null)
                    {
                        iCheckbox.RemoveClass("common-dim");
                        iCheckbox.Disabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Integer division truncates, so 7 / 2 * 2 = 6 differs from 7 (odd), while 6 / 2 * 2 = 6
        /// matches (even).
        /// </summary>
        private Boolean IsOdd(uint value)
        {
            return !(value == (value / 2 * 2));
        }

        public void SetItem(IDraggableListItem<T> aMediaPresetWrapper)
        {
            // The whole rebinding runs inside the dispose handler's WhenNotDisposed call.
            iDisposeHandler.WhenNotDisposed(() =>
                {
                    iMediaPresetWrapper = aMediaPresetWrapper;

                    // A row whose item is currently being sorted is hidden.
                    Container.Visible = !iMediaPresetWrapper.IsSorting;

                    if (iCheckbox != null)
                    {
                        iCheckbox.Toggled = iMediaPresetWrapper.Selected;
                    }

                    iInnerControl.SetValue(aMediaPresetWrapper);
                    iInnerControl.EditMode = iEditMode;

                    // Both alternating classes are removed first because the same row can be
                    // rebound to items of different parity.
                    iContainer.RemoveClass("view-playlist-alternating-light", "view-playlist-alternating-dark");

                    // The parity of the group index picks the shade: group 3 gets dark, group 4
                    // gets light, so all rows of one group share a shade.
                    if (IsOdd((uint)aMediaPresetWrapper.GroupIndex))
                    {
                        iContainer.AddClass("view-playlist-alternating-dark");
                    }
                    else
                    {
                        iContainer.AddClass("view-playlist-alternating-light");
                    }

                    // HEADER and SINGLETRACK get header styling; every other type is styled as a
                    // track, and only LASTTRACK adds the last-track class.
                    switch (aMediaPresetWrapper.MediaPresetDisplayType)
                    {
                        case DraggableListItemType.HEADER:

                            SetHeaderWithTracks();

                            break;
                        case DraggableListItemType.SINGLETRACK:
                            SetHeaderWithSingleTrack();

                            break;
                        default:
                            SetTracks(aMediaPresetWrapper.MediaPresetDisplayType == DraggableListItemType.LASTTRACK);

                            break;
                    }

                    // Spinner visibility follows the delete flag, so a row rebound mid-delete
                    // keeps its spinner.
                    ShowSpinner(iDeleteInProgress, true, false);
                }
            );
        }

        /// <summary>
        /// A group header carries only the header class and loses track, last-track and inactive
        /// styling.
        /// </summary>
        private void SetHeaderWithTracks()
        {
            iContainer.AddClass("view-playlist-header");
            iTrackContainer.RemoveClass("view-playlist-track");
            iContainer.RemoveClass("view-playlist-header-track", "view-playlist-track");

            iPlayinfo.RemoveClass("view-playlist-track-last");
            iTrackContainer.RemoveClass("common-text-inactive");
        }

        /// <summary>
        /// A single-track group is styled as header and track together and loses last-track and
        /// inactive styling.
        /// </summary>
        private void SetHeaderWithSingleTrack()
        {
            iContainer.RemoveClass("view-playlist-track", "view-playlist-header");
            iContainer.AddClass("view-playlist-header-track");

            iPlayinfo.RemoveClass("view-playlist-track-last");
            iTrackContainer.RemoveClass("common-text-inactive");
        }

        /// <summary>
        /// Track rows get inactive text; the header classes are cleared because a reused row may
        /// previously have been a header.
        /// </summary>
        private void SetTracks(Boolean aIsLastTrack)
        {
            iContainer.RemoveClass("view-playlist-header", "view-playlist-header-track");

            iTrackContainer.AddClass("common-text-inactive");
            iContainer.AddClass("view-playlist-track");

            if(aIsLastTrack)
            {
                iPlayinfo.AddClass("view-playlist-track-last");
            }
        }

        public JContainer TrackContainer
        {
            get { return iTrackContainer; }
        }

        public JContainer InnerContainer
        {
            get { return iInnerContainer; }
        }

        /// <summary>
        /// Resulting tree: container &gt; play info &gt; track container &gt; [checkbox, sort
        /// handle, inner container &gt; inner control]. The "ohjdraghandle" class marks the sort
        /// button. Only non-Java platforms also get "view-playlist-sort-row".
        /// </summary>
        private void CreateControls()
        {
            iContainer = iHandlers.HandlerOhJ
                .CreateDraggableContainer(new JDraggableContainerOptions
                    {
                        HasBadge = true,
                        DragBoundsContainer = iDragBoundsContainer,
                        IsDroppable = true
                    }
                ).WithClass("ull-width common-link");

            iPlayinfo = iHandlers.HandlerOhJ.CreateContainer();

            iTrackContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("view-playlist-track-container");
            iCheckbox = iHandlers.HandlerOhJ.CreateCheckBox(new JCheckBoxOptions() {UnCheckedCssClass = "icon-Checkbox", CheckedCssClass="icon-Checkbox-selected"}).WithClass("checkbox view-playlist-checkbox");
            iTrackContainer.Add(iCheckbox);


            iSortHandle = iHandlers.HandlerOhJ.CreateButton(string.Empty).WithClass("view-playlist-sort ohjdraghandle icon-Sort " + (iAppTab.PlatformRunnerOptions.SystemInfo.Platform != EPlatformId.Java ? "view-playlist-sort-row" : ""));
            iTrackContainer.Add(iSortHandle);
            iInnerContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("view-playlist-inner-container");
            iTrackContainer.Add(iInnerContainer);
            iInnerControl = iInnerControlFactory();
            iInnerContainer.Add(iInnerControl);
            iPlayinfo.Add(iTrackContainer);

            iContainer.Add(iPlayinfo);
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public JDraggableContainer Container
        {
            get { return iContainer; }
        }

        public IDraggableListItem<T> MediaPresetWrapper
        {
            get { return iMediaPresetWrapper; }
        }

        /// <summary>
        /// The dispose handler is disposed before the container. Nulling the checkbox, handle and
        /// spinner lets the null checks in ShowSpinner, the edit-mode-off branch and Selected skip
        /// them.
        /// </summary>
        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iContainer.Dispose();
            iCheckbox = null;
            iSortHandle = null;
            iSpinner = null;
        }

        public Boolean DeleteInProgress
        {
            get { return iDeleteInProgress; }
            set { iDeleteInProgress = value;}
        }

        /// <summary>
        /// Writes are ignored while a delete is pending, before any item is set, and after Dispose
        /// clears the checkbox.
        /// </summary>
        public bool Selected
        {
            set
            {
                if (!iDeleteInProgress && iMediaPresetWrapper != null && iCheckbox != null)
                {
                    iCheckbox.Toggled = value;
                }
            }
        }
    }
}
