/* ohjdraggablecontainer: an element that can be dragged (from its .ohjdraghandle if it has one)
   inside the element data-dragboundscontainerid. posY is the dragged element's top, from the visible
   top of that element (its scroll is not added). Fires ohjdraggablecontainer.dragstart(e, posY) on itself,
   ohjdraggablecontainer.dragmove(e, posY) on the bounds element, then
   ohjdraggablecontainer.dragend (released inside the bounds) or .dragcancel. While dragging, the
   .ohjdroppable element under the pointer gets vcandrop, and vdropped when released on it. A copy
   of the element follows the pointer while dragging, with the badge: setBadge(text). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjdraggablecontainer', {
        init: function () {
            var self = this;
            this.$el.on('vmousedown', function (e) {
                var handles = self.$el.find('.ohjdraghandle');
                if (handles.length && !$(e.target).closest(handles).length) { return; }
                self.press(e);
            });
        },
        bounds: function () { return $(document.getElementById(String(this.o.dragboundscontainerid))); },
        // aTop: the dragged element's top, in the window.
        posY: function (aTop) {
            var b = this.bounds();
            return Math.round(b.length ? aTop - b[0].getBoundingClientRect().top : aTop);
        },
        target: function (aEvent) {
            return $(document.elementFromPoint(aEvent.clientX, aEvent.clientY)).closest('.ohjdroppable').not(this.el);
        },
        press: function (aDown) {
            var self = this, dragging = false, over = $(), posY, r,
                move = $.ohj.throttle(function (aPosY) { self.bounds().triggerHandler('ohjdraggablecontainer.dragmove', [aPosY]); }, 50);
            $(document).on('vmousemove.ohjdrag', function (e) {
                if (!dragging && Math.abs(e.pageY - aDown.pageY) + Math.abs(e.pageX - aDown.pageX) < 5) { return; }
                if (!dragging) {
                    dragging = true;
                    self.$el.addClass('ohjdragging');
                    // The copy lets events through to the element under the pointer, and holds no ids.
                    r = self.el.getBoundingClientRect();
                    self.copy = self.$el.clone().addClass('ohjdraggablecontainer-copy').css({ position: 'fixed', left: r.left, width: r.width, height: r.height, margin: 0, zIndex: 10000, pointerEvents: 'none' }).show().appendTo(document.body);
                    self.copy.find('[id]').addBack().removeAttr('id');
                    self.fire('ohjdraggablecontainer.dragstart', [self.posY(r.top)]);
                }
                // The copy's top moves with the pointer from where it was pressed.
                var t = self.target(e), top = r.top + e.pageY - aDown.pageY;
                self.copy.css('top', top);
                posY = self.posY(top);
                move(posY);
                if (t[0] !== over[0]) {
                    over = t;
                    t.triggerHandler('vcandrop');
                }
                return $.fn.stopEvent(e);
            }).one('vmouseup', function (e) {
                var b = self.bounds(), r = b.length ? b[0].getBoundingClientRect() : null, t;
                move.cancel();
                $(document).off('vmousemove.ohjdrag');
                if (!dragging) { return; }
                // The copy's last top goes again: a pointer held still while the list autoscrolls sends no move.
                b.triggerHandler('ohjdraggablecontainer.dragmove', [posY]);
                self.$el.removeClass('ohjdragging');
                self.copy.remove();
                self.copy = null;
                if (r && (e.clientX < r.left || e.clientX > r.right || e.clientY < r.top || e.clientY > r.bottom)) {
                    self.fire('ohjdraggablecontainer.dragcancel');
                    return;
                }
                t = self.target(e);
                t.triggerHandler('vdropped');
                self.fire('ohjdraggablecontainer.dragend');
            });
        },
        // The badge shows on the dragged copy only; letting go removes it with the copy.
        setBadge: function (aText) {
            if (!this.copy) { return; }
            var badge = this.copy.children('.ohjdraggablecontainer-badge');
            if (!badge.length) { badge = $('<span class="ohjdraggablecontainer-badge"></span>').appendTo(this.copy); }
            badge.text(aText === undefined || aText === null ? '' : aText).toggle(aText !== undefined && aText !== null && aText !== '');
        }
    });
}(jQuery));
