/*
 * Bridges a draggable element in the browser to events on the server. Client script bindings
 * forward drag and drop notifications through xappforms.tx as named messages. The constructor
 * routes those messages to the private On* handlers, which parse the reported vertical position
 * into PositionY and raise the matching .NET events. A drag runs in order: dragstart attaches the
 * move and end bindings, dragmove updates the position, and dragend or dragcancel removes those
 * bindings again. The dragstart binding exists only while DragStart has a subscriber, so DragMove
 * and DragEnd fire only after something subscribes to DragStart.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org 
{
    /// <summary>
    /// The options used to configure the container
    /// </summary>
    public class JDraggableContainerOptions
    {
        /// <summary>
        /// Configure a new options for the container
        /// </summary>
        public JDraggableContainerOptions ()
        {
            // The container constructor reads DragBoundsContainer.Id, so a container must be
            // assigned before these options are passed in.
            DragBoundsContainer = null;
            IsDroppable = false;
            HasBadge = false;
        }
        
        /// <summary>
        /// Gets or sets the drag bounds container.
        /// </summary>
        /// <value>
        /// The drag bounds container.
        /// </value>
        public IContainerControl DragBoundsContainer {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether can be dragged.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is droppable; otherwise, <c>false</c>.
        /// </value>
        public bool IsDroppable {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CyreTro.Org.JDraggableContainerOptions"/> has badge.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if has badge; otherwise, <c>false</c>.
        /// </value>
        public bool HasBadge {
            get;
            set;
        }
    
    }
    
    /// <summary>
    /// Container with getures using jquery mobile and ohj
    /// </summary>
    public class JDraggableContainer:
        JContainerControl
    {
        /// <summary>
        /// Backing delegates for the public events. Each is raised with an empty EventArgs, so
        /// handlers read PositionY to get the position.
        /// </summary>
        private EventHandler<EventArgs> iDragStart;
        private EventHandler<EventArgs> iDragMove;
        private EventHandler<EventArgs> iDragEnd;
        private EventHandler<EventArgs> iDragCancel;
        private EventHandler<EventArgs> iDropped;
        private EventHandler<EventArgs> iCanDrop;
        private IContainerControl iDragBoundsContainer;
        /// <summary>
        /// Written directly as the out argument of Double.TryParse in OnDragStart and OnDragMove,
        /// not through the PositionY setter.
        /// </summary>
        private double iPositionY;
        
        public JDraggableContainer (IModuleControl aModuleControl, JModuleTabHandler aJModuleTabHandler, JDraggableContainerOptions aOptions):
            base(ControlArgs.DataElement(aModuleControl, "div", "ohj", "ohjdraggablecontainer", "dragboundscontainerid", aOptions.DragBoundsContainer.Id))
        {
            // These handlers are registered for every instance, but they receive messages only
            // once the matching client bindings are attached by the event accessors or by
            // OnDragStart.
            ControlRegisterEventHandler("dragstart", OnDragStart);
            ControlRegisterEventHandler("dragmove", OnDragMove);
            ControlRegisterEventHandler("dragend", OnDragEnd);
            ControlRegisterEventHandler("dragcancel", OnDragCancel);
            
            AddClass("ohjdraggable");
            // The candrop and dropped messages are handled only for droppable containers, so
            // CanDrop and Dropped are never raised when IsDroppable is false.
            if (aOptions.IsDroppable)
            {
                AddClass("ohjdroppable");
                ControlRegisterEventHandler("candrop",OnCanDrop);
                ControlRegisterEventHandler("dropped",OnDropped);
            }
            Init();
            
            // The bounds container is kept because drag-move events are bound on its element
            // rather than on this one; it is also tagged with a CSS class.
            iDragBoundsContainer = aOptions.DragBoundsContainer;
            iDragBoundsContainer.AddClass("ohjdraggablecontainerbounds");
            
            
        }
        
        /// <summary>
        /// Gets or sets the position y.
        /// </summary>
        /// <value>
        /// The position y.
        /// </value>
        public double PositionY
        {
            get
            {
                return iPositionY;
            }
            set
            {
                iPositionY = value;                
            }
        }
        
        /// <summary>
        /// Sets the badge text.
        /// </summary>
        /// <value>
        /// The badge text.
        /// </value>
        public string BadgeText{
            set
            {
                // Write-only: each assignment sends the text to the client-side setBadge action,
                // and no value is kept on the server.
                DoOhjAction("setBadge",value);
            }
        }
        
        /// <summary>
        /// Occurs when can drop.
        /// </summary>
        public event EventHandler<EventArgs> CanDrop
        {
            add{
                // Each add attaches a binding that forwards the client 'vcandrop' event as a
                // 'candrop' message. Remove detaches every 'vcandrop' binding on the element.
                this.ControlEval(iSelector + ".on('vcandrop',function(event) { xappforms.tx('" + Id + "', 'candrop',[]); });");                
                iCanDrop += value;
            }
            remove{
                this.ControlEval(iSelector + ".off('vcandrop')");
                iCanDrop -= value;
            }
        }
        
        /// <summary>
        /// Occurs when dropped.
        /// </summary>
        public event EventHandler<EventArgs> Dropped
        {
            add{
                this.ControlEval(iSelector + ".on('vdropped',function(event) { xappforms.tx('" + Id + "', 'dropped',[]); });");                
                iDropped += value;
            }
            remove{
                this.ControlEval(iSelector + ".off('vdropped')");
                iDropped -= value;
            }
        }
        
        /// <summary>
        /// Occurs when drag start.
        /// </summary>
        public event EventHandler<EventArgs> DragStart
        {
            add {
                // The client binding is attached only for the first subscriber, so later
                // subscribers share the single forwarded message sent per drag start.
                if (iDragStart == null)
                {
                    ControlEval(iSelector + ".on('ohjdraggablecontainer.dragstart',function(event,posY) {  xappforms.tx('" + Id + "', 'dragstart',[['posY',posY]]); });");
                }
                iDragStart += value; 
            }
            remove {
                iDragStart -= value; 
                // The binding is detached once the last handler is removed. From then on
                // OnDragStart never runs, so the move and end bindings are not attached either.
                if (iDragStart == null)
                {
                    ControlEval(iSelector + ".off('ohjdraggablecontainer.dragstart')");
                }
            }
        }
        
        /// <summary>
        /// Occurs when drag cancel.
        /// </summary>
        public event EventHandler<EventArgs> DragCancel
        {
            add {
                // As with CanDrop, each add attaches another client binding, and remove detaches
                // all of them at once.
                ControlEval(iSelector + ".on('ohjdraggablecontainer.dragcancel',function(event) {  xappforms.tx('" + Id + "', 'dragcancel',[]); });" );
                iDragCancel += value;
            }
            remove {
                ControlEval(iSelector + ".off('ohjdraggablecontainer.dragcancel')");                
                iDragCancel -= value;
            }
        }
                
        /// <summary>
        /// Occurs when drag move.
        /// </summary>
        public event EventHandler<EventArgs> DragMove
        {
            add {
                // No client binding is made here. The dragmove forwarding is attached in
                // OnDragStart and removed in OnDragEnd or OnDragCancel.
                iDragMove += value; 
            }
            remove {
                iDragMove -= value; 
            }
        }
        
        /// <summary>
        /// Occurs when drag end.
        /// </summary>
        public event EventHandler<EventArgs> DragEnd
        {
            add {
                iDragEnd += value; 
            }
            remove {
                iDragEnd -= value; 
            }
        }
        
        private void OnCanDrop (IDictionary<string, string> aProperties)
        {
            if (iCanDrop != null)
            {
                iCanDrop(this,new EventArgs());
            }
        }
        
        private void OnDropped (IDictionary<string, string> aProperties)
        {
            if (iDropped != null)
            {
                iDropped(this,new EventArgs());
            }
        }
        
        private void OnDragStart(IDictionary<string,string> aProperties)
        {
            // A null or empty posY skips parsing and leaves PositionY unchanged. A non-numeric
            // value such as "abc" makes TryParse store 0 in PositionY, and no bindings or event
            // follow. With "120.5", PositionY becomes 120.5 before the bindings are attached.
            if (!String.IsNullOrEmpty(aProperties["posY"]) &&
                Double.TryParse(aProperties["posY"], out iPositionY))
            {
                // Move events are listened for on the bounds container element and end events on
                // this element. Both are detached again in OnDragEnd and OnDragCancel.
                ControlEval(@"$('#" + iDragBoundsContainer.Id + @"').on('ohjdraggablecontainer.dragmove',function(event,posY) { xappforms.tx('" + Id + "', 'dragmove',[['posY',posY]]); });");
                ControlEval(iSelector + ".on('ohjdraggablecontainer.dragend',function(event) { xappforms.tx('" + Id + "', 'dragend',[]); });" );
                
                if (iDragStart != null)
                {
                    iDragStart(this,new EventArgs());
                }
                
            }
        }
        private void OnDragMove(IDictionary<string,string> aProperties)
        {
            // Uses the same parsing rule as OnDragStart. DragMove is raised only after a
            // successful parse, with the new value already in PositionY.
            if (!String.IsNullOrEmpty(aProperties["posY"]) &&
                Double.TryParse(aProperties["posY"], out iPositionY))
            {
                if (iDragMove != null)
                {
                    iDragMove(this,new EventArgs());
                }            
            }
        }
        private void OnDragCancel(IDictionary<string,string> aProperties)
        {
            // Cancellation removes the same per-drag bindings as a normal end. The next drag start
            // then attaches them fresh instead of adding to bindings left over from this drag.
            ControlEval(@"$('#" + iDragBoundsContainer.Id + @"').off('ohjdraggablecontainer.dragmove')");
            ControlEval(iSelector + ".off('ohjdraggablecontainer.dragend')");
            
            if (iDragCancel != null)
            {
                iDragCancel(this,new EventArgs());                
            }
        }
        
        private void OnDragEnd(IDictionary<string,string> aProperties)
        {
            ControlEval(@"$('#" + iDragBoundsContainer.Id + @"').off('ohjdraggablecontainer.dragmove')");
            ControlEval(iSelector + ".off('ohjdraggablecontainer.dragend')");
            
            if (iDragEnd != null)
            {
                iDragEnd(this,new EventArgs());                
            }
        }
        
    }
}
