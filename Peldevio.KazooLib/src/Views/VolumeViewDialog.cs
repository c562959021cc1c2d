/*
 * A popover dialog of volume dials for the current room. SetRoom tears down what was built before,
 * then for a non-null room nests three bindings: room's zone sender, then room's zone receiver,
 * then the chosen zone's HasListeners. Without listeners the inner container shows one dial, or a
 * no-volume widget, for the room. With listeners a border layout shows the master dial and the
 * room's dial on top and arrow buttons in the middle. The dialog then watches the zone's listener
 * list, keeping a volume controller and HasVolume binding per other room. Those changes signal a
 * moderator, which calls RefreshContents to rebuild the paged list of child dials on the network
 * scheduler.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views
{
    public class VolumeViewDialog:IControl, IDisposable, IOrderedWatcher<IStandardRoom>
    {
        /// <summary>
        /// The dialog widget. Its Dialog is exposed through the Dialog property, and its Body holds
        /// iInnerContainer.
        /// </summary>
        private CommonDialogWidget iContainer;
        /// <summary>
        /// Everything this class shows goes in here, and it is cleared wholesale on each rebuild.
        /// </summary>
        private IContainerControl iInnerContainer;
        private TabHandlers iHandlers;
        private IStandardRoom iStandardRoom;
        private Binding<IZoneSender> iZoneSenderBinding;
        private Binding<IZoneReceiver> iZoneReceiverBinding;
        private Binding<bool> iHasListenersBinding;
        /// <summary>
        /// The paged list of child-room dials. Null whenever RefreshContents has not built one or
        /// it has been removed.
        /// </summary>
        private JPagedList iContents;
        /// <summary>
        /// Disposed in DisposeBindings but never assigned in this class.
        /// </summary>
        private ModeratedBindingOrdered<IStandardRoom> iZoneListeners;
        private VolumeDialWidget iMasterVolume;
        private IRoomController iCurrentRoom;
        private NoVolumeDialWidget iNoVolumeWidget;
        /// <summary>
        /// Controllers for listener rooms other than this room, keyed by controller name and filled
        /// by AddChildVolume.
        /// </summary>
        private Dictionary<String, IVolumeController> iVolumeControllers;
        /// <summary>
        /// HasVolume bindings keyed by name. Besides the child rooms, it holds "Master" and the
        /// current room's controller name in multiroom mode, or just the current room's name
        /// otherwise.
        /// </summary>
        private Dictionary<String, Binding<bool>> iHasVolumeBindings; 
        private IZoneSender iZone;
        /// <summary>
        /// Cached HasListeners value. The dial widgets read it, and RefreshContents only builds the
        /// paged list while it is true.
        /// </summary>
        private bool iHasListeners;
        private IVolumeController iMasterVolumeController;
        private IVolumeController iCurrentVolumeController;
        /// <summary>
        /// True only while this object is registered on iZone.Listeners. Every RemoveWatcher call
        /// is guarded by it so removal happens at most once.
        /// </summary>
        private bool iWatchingZone;
        private JBorderLayout iLayout;
        private ModeratorWaitUntilQuiet iOnChangedModerator;
        private IControl iCurrentRoomWidget;
        private AppTab iAppTab;
        private readonly String iIndicatorCssClass;
        
        public VolumeViewDialog(AppTab aAppTab, IControl aOpenBtn, ePopoverDirection aPopoverDirection, bool aShowHeader, String aIndicatorCssClass)
        {
            iAppTab = aAppTab;
            iHandlers = aAppTab.TabHandler;
            iVolumeControllers = new Dictionary<string, IVolumeController>();
            iHasVolumeBindings = new Dictionary<string, Binding<bool>>();
            iWatchingZone = false;
            // AddChildVolume, RemoveChildVolume and the child HasVolume bindings signal this
            // moderator. Its callback is RefreshContents, with the default moderated timeout from
            // Config.
            iOnChangedModerator = new ModeratorWaitUntilQuiet(Config.kDefaultModeratedTimeout, RefreshContents);
            iIndicatorCssClass = aIndicatorCssClass;


            // The close button is shown exactly when the header is, so closebtn ends up equal to
            // aShowHeader.
            bool closebtn = false;

            if(aShowHeader)
            {
                closebtn = true;
            }

            // Popovers other than CenterScreen get a clear backdrop and are positioned at the open
            // button. Anchor is the lowercased enum name, so TopRight gives "topright".
            iContainer = new CommonDialogWidget(aAppTab.TabHandler, new JDialogOptions(){
                OpenBtn = aOpenBtn,
                BackDropCssClass = aPopoverDirection != ePopoverDirection.CenterScreen ? "clearbackdrop" : "",
                Anchor = Enum.GetName(typeof(ePopoverDirection), aPopoverDirection).ToLower(),
                Position = aPopoverDirection != ePopoverDirection.CenterScreen ? aOpenBtn:null
            },string.Empty,string.Empty, "0","0",closebtn);

            iContainer.Dialog.AddClass("widget-common-dialog widget-volume-dialog common-background common-fixed-element");



            // Only the three right-hand directions get a direction class and an arrow element.
            // Other directions, including CenterScreen, get neither.
            if(aPopoverDirection == ePopoverDirection.TopRight)
            {
                iContainer.Dialog.AddClass("widget-volume-dialog-topright");
                iContainer.Dialog.Add(aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-popover-arrow widget-popover-arrow-top widget-popover-arrow-pullright")); 
            }
            else if(aPopoverDirection == ePopoverDirection.BottomRight)
            {
                iContainer.Dialog.AddClass("widget-volume-dialog-bottomright");
                iContainer.Dialog.Add(aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-popover-arrow widget-popover-arrow-bottom widget-popover-arrow-pullright")); 
            }
            else if (aPopoverDirection == ePopoverDirection.MiddleRight)
            {
                iContainer.Dialog.AddClass("widget-volume-dialog-middleright");
                iContainer.Dialog.Add(aAppTab.TabHandler.Handler.CreateContainer().WithClass("widget-popover-arrow widget-popover-arrow-right")); 
            }

            // Reopening the dialog refreshes any paged list already built.
            iContainer.Dialog.Open += (s, e) =>
                                          {
                                              if (iContents != null)
                                              {
                                                  iContents.Refresh();
                                              }
                                          };


            iInnerContainer = iHandlers.HandlerOhJ.CreateContainer().WithClass("full-height");
            iContainer.Body.Add(iInnerContainer);
         

            // Until SetRoom is called the dialog shows the no-volume widget, with an empty room
            // name because iStandardRoom is still null.
            ShowNoData();
        }

        private void RoomDisposing(Object sender, CurrentRoomEventArgs e)
        {
            DisposeBindings();
            ShowNoData();
        }

        /// <summary>
        /// The room name comes from iStandardRoom, or is empty before any room is set.
        /// </summary>
        private void ShowNoData()
        {
            // Once we have shown the let's get started build don't do it again
            if (iNoVolumeWidget == null)
            {
                iInnerContainer.Clear();
                iInnerContainer.Add(iAppTab.TabHandler.Handler.CreateContainer().WithClass("arrow bottom"));
                //For single widget
                iContents = null;
                iCurrentRoomWidget = null;

                     // Built as a single widget with no listeners flag, unlike the per-room
                     // no-volume widgets.
                     string room =  iStandardRoom==null ? string.Empty : iStandardRoom.Name;
                     iNoVolumeWidget = new NoVolumeDialWidget(iHandlers, false, true, false,room);
                     iInnerContainer.Add(iNoVolumeWidget);
            }
        }

        /// <summary>
        /// Removes only the widget itself and nulls the field, so the next ShowNoData builds a
        /// fresh one.
        /// </summary>
        private void HideNoData()
        {
            if (iNoVolumeWidget != null)
            {
                iInnerContainer.FindAndRemoveChild(iNoVolumeWidget);
                iNoVolumeWidget = null;
            }
        }

        /// <summary>
        /// The old widgets, bindings and controllers are all discarded before the new room's
        /// bindings are built.
        /// </summary>
        public void SetRoom(IRoomController aCurrentRoom)
        {
            HideNoData();
            DisposeBindings();
            // remove any old volume controls
            iInnerContainer.Clear();
            iCurrentRoomWidget = null;
            iContents = null;

            // iStandardRoom is only replaced for a non-null room. A null call keeps the previous
            // room there.
            if (aCurrentRoom != null)
            {
                iStandardRoom = aCurrentRoom.StandardRoom;
            }

            iCurrentRoom = aCurrentRoom;
            if (aCurrentRoom != null)
            {
                CreateBindings();
            }
        }

        /// <summary>
        /// Disposes HasVolume bindings first, then child, master and current-room controllers. It
        /// then disposes the HasListeners, zone-sender and zone-receiver bindings and drops the
        /// listener watch. RemoveWatcher uses iZone, so the watch must be dropped before iZone
        /// changes.
        /// </summary>
        private void DisposeBindings()
        {
            foreach (KeyValuePair<String, Binding<bool>> kvp in iHasVolumeBindings)
            {
                kvp.Value.Dispose();
            }
            iHasVolumeBindings.Clear();
            iInnerContainer.Clear();
            foreach (KeyValuePair<String, IVolumeController> kvp in iVolumeControllers)
            {
                kvp.Value.Dispose();
            }
            iVolumeControllers.Clear();
            if (iMasterVolumeController != null)
            {
                iMasterVolumeController.Dispose();
                iMasterVolumeController = null;
            }
            if (iCurrentVolumeController != null)
            {
                iCurrentVolumeController.Dispose();
                iCurrentVolumeController = null;
            }
            if (iHasListenersBinding != null)
            {
                iHasListenersBinding.Dispose();
                iHasListenersBinding = null;
            }
            if (iZoneSenderBinding != null)
            {
                iZoneSenderBinding.Dispose();
                iZoneSenderBinding = null;
            }
            if (iZoneReceiverBinding != null)
            {
                iZoneReceiverBinding.Dispose();
                iZoneReceiverBinding = null;
            }
            if (iWatchingZone)
            {
                iZone.Listeners.RemoveWatcher(this);
                iWatchingZone = false;
            }
            if(iZoneListeners != null)
            {
                iZoneListeners.Dispose();
                iZoneListeners = null;
            }
        }


        /// <summary>
        /// Expects iCurrentRoom to be set. Each new zone sender value tears down the inner receiver
        /// binding, the HasListeners binding and any listener watch, then binds the zone receiver
        /// again.
        /// </summary>
        private void CreateBindings()
        {
            iZoneSenderBinding = new Binding<IZoneSender>(
               iCurrentRoom.StandardRoom.ZoneSender,
               zone =>
               {
                   if (iWatchingZone)
                   {
                       iZone.Listeners.RemoveWatcher(this);
                       iWatchingZone = false;
                   }
                   if (iHasListenersBinding != null)
                   {
                       iHasListenersBinding.Dispose();
                       iHasListenersBinding = null;
                   }
                   if (iZoneReceiverBinding != null)
                   {
                       iZoneReceiverBinding.Dispose();
                       iZoneReceiverBinding = null;
                   }
                   // Rebinding the receiver inside the sender callback means a sender change
                   // always re-evaluates which zone to use.
                   iZoneReceiverBinding = new Binding<IZoneReceiver>(
                        iCurrentRoom.StandardRoom.ZoneReceiver,
                        zoneReceiver =>
                        {
                            if (iWatchingZone)
                            {
                                iZone.Listeners.RemoveWatcher(this);
                                iWatchingZone = false;
                            }
                            if (iHasListenersBinding != null)
                            {
                                iHasListenersBinding.Dispose();
                                iHasListenersBinding = null;
                            }
                            // A room receiving from another zone's sender uses that sender.
                            // Otherwise it uses its own zone sender from the outer binding. iZone
                            // is replaced only after the watch on the old zone has been removed.
                            if (zoneReceiver.ZoneSender != null)
                            {
                                iZone = zoneReceiver.ZoneSender;
                            }
                            else
                            {
                                iZone = zone;
                            }
                            // Every HasListeners change rebuilds the whole dialog content from
                            // scratch for the zone chosen above.
                            iHasListenersBinding = new IdBinding<bool>(
                                "VolumeView.HasListeners",
                                iZone.HasListeners,
                                hasListeners =>
                                {
                                    iHasListeners = hasListeners;
                                    if (iWatchingZone)
                                    {
                                        iZone.Listeners.RemoveWatcher(this);
                                        iWatchingZone = false;
                                    }


                                    // Nulling iNoVolumeWidget after the clear lets a later
                                    // ShowNoData build a new widget instead of assuming the old
                                    // one is still shown.
                                    iInnerContainer.Clear();
                                    iContents = null;
                                    iCurrentRoomWidget = null;
                                    iNoVolumeWidget = null;
                                    iMasterVolume = null;
                                    // Only the volume bindings and controllers are disposed here.
                                    // The sender, receiver and HasListeners bindings above this
                                    // callback stay alive.
                                    foreach (KeyValuePair<String, Binding<bool>> kvp in iHasVolumeBindings)
                                    {
                                        kvp.Value.Dispose();
                                    }
                                    iHasVolumeBindings.Clear();
                                    if (iMasterVolumeController != null)
                                    {
                                        iMasterVolumeController.Dispose();
                                        iMasterVolumeController = null;
                                    }
                                    if (iCurrentVolumeController != null)
                                    {
                                        iCurrentVolumeController.Dispose();
                                        iCurrentVolumeController = null;
                                    }

                                    foreach (KeyValuePair<String, IVolumeController> kvp in iVolumeControllers)
                                    {
                                        kvp.Value.Dispose();
                                    }
                                    iVolumeControllers.Clear();

                                    if (hasListeners)
                                    {
                                        iContainer.Dialog.AddClass("widget-volume-dialog-multiroom");

                                    // Just a hack to make sure that page layout is correct
                                        if (iAppTab.Body != null && iContainer.Dialog.IsOpen)
                                        {
                                            iAppTab.Body.Refresh();
                                        }


                                        // Top takes half the height and Bottom holds the page
                                        // indicators. The arrow buttons' classes match the Next
                                        // and Prev button selectors that RefreshContents passes to
                                        // the paged list.
                                        iLayout = iHandlers.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions() { TopHeight = "50%", BottomHeight = "30px" });
                                        iLayout.Middle.Add(iHandlers.HandlerOhJ.CreateButtonContainer().WithClass("icon-Arrow-Left common-link widget-volume-dialog-multiroom-arrow pull-left widget-volume-dialog-multiroom-arrow-left"));
                                        iLayout.Middle.Add(iHandlers.HandlerOhJ.CreateButtonContainer().WithClass("icon-Arrow-RIght common-link widget-volume-dialog-multiroom-arrow pull-left widget-volume-dialog-multiroom-arrow-right"));
                                        iLayout.Init();

                                        // The master controller comes from the zone, not the room.
                                        iMasterVolumeController = iZone.CreateVolumeController();
                                        iHasVolumeBindings.Add("Master", new Binding<bool>(iMasterVolumeController.HasVolume,
                                            hasVolume =>
                                            {
                                                // When the master has volume, the layout is put in
                                                // the inner container and any earlier master dial is
                                                // swapped for a new one. When it has none, the
                                                // container falls back to the no-volume widget.
                                                if (hasVolume)
                                                {
                                                    HideNoData();
                                                    iInnerContainer.Add(iLayout);
                                                    if (iMasterVolume != null)
                                                    {
                                                        iLayout.Top.FindAndRemoveChild(iMasterVolume);
                                                    }
                                                    iMasterVolume = new VolumeDialWidget(iAppTab, true, true, iHasListeners, iMasterVolumeController);
                                                    iLayout.Top.Add(iMasterVolume);
                                                }
                                                else
                                                {
                                                    iInnerContainer.Clear();
                                                    ShowNoData();
                                                }
                                            }));


                                        // This room's dial is always inserted at index 0 of Top,
                                        // so it sits before the master dial. A HasVolume change
                                        // first removes the previous room widget.
                                        iCurrentVolumeController = iStandardRoom.CreateVolumeController();
                                        iHasVolumeBindings.Add(
                                            iCurrentVolumeController.Name,
                                            new Binding<bool>(
                                                iCurrentVolumeController.HasVolume,
                                                hasVolume =>
                                                {
                                                    if (iCurrentRoomWidget != null)
                                                    {
                                                        iLayout.Top.FindAndRemoveChild(iCurrentRoomWidget);
                                                        iCurrentRoomWidget = null;
                                                    }
                                                    if (hasVolume)
                                                    {
                                                        iCurrentRoomWidget = new VolumeDialWidget(iAppTab, false, true, iHasListeners, iCurrentVolumeController);
                                                    }
                                                    else
                                                    {
                                                        iCurrentRoomWidget = new NoVolumeDialWidget(iHandlers, false, true, iHasListeners, iCurrentVolumeController.Name);
                                                    }
                                                    iLayout.Top.Insert(iCurrentRoomWidget, 0);
                                                }));
                                        // There is only need to add the zone listener if we have a master volume (sender) otherwise we can simply just watch to make sure whether a dac was removed
                                        // We will have zone listeners through a volume detail control (potentially?), 
                                        // so this will not be a prime consumer but will still need to observe the network in case it changes.
                                        Do.Assert(!iWatchingZone);
                                        iZone.Listeners.AddWatcher(this);
                                        iWatchingZone = true;
                                    }
                                    else
                                    {


                                        // Single-room mode: the multiroom class goes, and one dial
                                        // or no-volume widget fills the inner container, replaced
                                        // on each HasVolume change.
                                        iContainer.Dialog.RemoveClass("widget-volume-dialog-multiroom");

                                        // Just a hack to make sure that page layout is correct
                                        if (iAppTab.Body != null && iContainer.Dialog.IsOpen)
                                        {
                                            iAppTab.Body.Refresh();
                                        }

                                        iCurrentVolumeController = iStandardRoom.CreateVolumeController();
                                        iHasVolumeBindings.Add(iCurrentVolumeController.Name,
                                            new Binding<bool>(
                                                iCurrentVolumeController.HasVolume,
                                                hasVolume =>
                                                {
                                                    iInnerContainer.Clear();
                                                    if (hasVolume)
                                                    {
                                                        VolumeDialWidget widget = new VolumeDialWidget(iAppTab, false, true, iHasListeners, iCurrentVolumeController);
                                                        iInnerContainer.Add(widget);
                                                    }
                                                    else
                                                    {
                                                        NoVolumeDialWidget nodialWidget = new NoVolumeDialWidget(iHandlers, false, true, iHasListeners, iCurrentVolumeController.Name);
                                                        iInnerContainer.Add(nodialWidget);
                                                    }
                                                }));
                                    }
                                });
                        });
               });
        }

        #region IControl implementation

        /// <summary>
        /// Exposes the dialog so callers can open it or check its state.
        /// </summary>
        public JDialog Dialog
        {
            get { return iContainer.Dialog; }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// The moderator is disposed before the bindings that signal it, and the dialog widget is
        /// disposed last.
        /// </summary>
        public void Dispose()
        {
            iOnChangedModerator.Dispose();
            DisposeBindings();
            iContainer.Dispose();

        }
        #endregion
        #region IOrderedWatcher implementation
        /// <summary>
        /// The index is ignored. Child dials are ordered by RefreshContents, not by position in the
        /// zone list.
        /// </summary>
        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            // Only atm way to tell difference between zones with a master and those without _um_
            if (aItem.Name != iStandardRoom.Name)
            {
                AddChildVolume(aItem);
            }
        }

        /// <summary>
        /// Controller names must be unique here: Dictionary.Add throws for a name already present.
        /// An existing HasVolume binding under the same name is disposed and replaced.
        /// </summary>
        public void AddChildVolume(IStandardRoom aItem)
        {
            IVolumeController vc = aItem.CreateVolumeController();
            iVolumeControllers.Add(vc.Name, vc);
            if (iHasVolumeBindings.ContainsKey(vc.Name))
            {
                Binding<bool> binding = iHasVolumeBindings[vc.Name];
                iHasVolumeBindings.Remove(vc.Name);
                binding.Dispose();
            }
            Binding<bool> hasVolumeBinding = new Binding<bool>(
                vc.HasVolume,
                hasVolume =>
                {
                    // The callback only signals. RefreshContents reads each controller's
                    // HasVolume.Value itself when it rebuilds.
                    iOnChangedModerator.Signal();
                });
            iHasVolumeBindings.Add(vc.Name, hasVolumeBinding);
        }

        public void OrderedClose()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedOpen()
        {
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            if (aItem.Name != iStandardRoom.Name)
            {
                RemoveChildVolume(aItem);
            }
        }

        /// <summary>
        /// The paged list and indicators are removed at once, so the removed room's dial is gone
        /// before the moderated refresh runs. Entries are added under the controller's Name and
        /// looked up here by the room's Name, so the two must match or the lookups throw.
        /// </summary>
        private void RemoveChildVolume(IStandardRoom aItem)
        {
            if (iContents != null)
            {
                iLayout.Middle.FindAndRemoveChild(iContents);
                iContents = null;
                iLayout.Bottom.Clear();
            }
            IVolumeController vc = iVolumeControllers[aItem.Name];
            Binding<bool> binding = iHasVolumeBindings[aItem.Name];
            // Both entries are removed inside the assertions, and the binding is disposed before
            // its controller.
            Do.Assert(iVolumeControllers.Remove(aItem.Name));
            Do.Assert(iHasVolumeBindings.Remove(aItem.Name));
            binding.Dispose();
            vc.Dispose();
            iOnChangedModerator.Signal();
        }

        /// <summary>
        /// Runs on the network scheduler. It rebuilds the list only when at least one child
        /// controller exists and the zone has listeners; otherwise the list is just removed.
        /// </summary>
        private void RefreshContents()
        {
            iAppTab.Network.Schedule(
            () =>
                {
                    if (iContents != null)
                    {
                        iLayout.Middle.FindAndRemoveChild(iContents);
                        iContents = null;
                        iLayout.Bottom.Clear();
                    }
                    if (iVolumeControllers.Values.Count > 0 && iHasListeners)
                    {
                        // The indicator selector is a dot plus the indicator class, so a class
                        // "dots" gives ".dots", matching the container added to Bottom below.
                        iContents = iHandlers.HandlerOhJ.CreatePagedList(new JPagedListOptions() { IndicatorSelector = "." + iIndicatorCssClass, TouchSwipeable = false, Margin = 0, Center = true, ItemHeight = 190, ItemWidth = 190, NextBtnSelector = ".widget-volume-dialog-multiroom-arrow-right", PrevBtnSelector = ".widget-volume-dialog-multiroom-arrow-left" }).WithClass("widget-volume-dialog-multiroom-content pull-left");

                        IContainerControl indicators = iHandlers.Handler.CreateContainer().WithClass(iIndicatorCssClass);
                        iLayout.Bottom.Add(indicators);

                        // Each child controller becomes one page item, in dictionary enumeration
                        // order: a dial if it has volume, or a no-volume widget showing its name.
                        foreach (IVolumeController vc in iVolumeControllers.Values)
                        {
                            if (vc.HasVolume.Value)
                            {
                                var widget = new VolumeDialWidget(iAppTab, false, false, iHasListeners, vc);
                                iContents.Add(widget);
                            }
                            else
                            {
                                NoVolumeDialWidget widget = new NoVolumeDialWidget(iHandlers, false, false, iHasListeners, vc.Name);
                                iContents.Add(widget);
                            }
                        }
                        // Middle holds the left arrow at index 0 and the right arrow at index 1.
                        // Inserting at 1 places the list between the two arrows.
                        iLayout.Middle.Insert(iContents, 1);
                    }
                }
            );
        }

        #endregion
    }
}
