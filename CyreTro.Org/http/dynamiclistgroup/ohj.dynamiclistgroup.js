/* ohjdynamiclistgroup: a list of items of different heights inside a scroller (data-scrollerid),
   shown through a ring of "domslots" reusable items (item i uses slot i % domslots); the server
   places them. data: contentheight, bottommargin, contentoffset, listitemcssclass, itemcount,
   scrollthrottle, refreshonresize; height, rendertimer, autofit, pointerscroller, touchscroller
   and preservescrollposition are accepted. setItem(slot, selector), showItem(i, x, y),
   moveItem(i, x, y, noAnimate), setItemVisibility(i, bool), refresh(count, contentheight),
   scrollToIndex(i). Events listscroll(e, {scroll}), sizechanged(e, {viewportHeight}). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjdynamiclistgroup', {
        defaults: { itemcount: 0, contentheight: 0, domslots: 50, scrollthrottle: 50, bottommargin: 0, contentoffset: 0, refreshonresize: true },
        init: function () {
            var self = this, o = this.o;
            this.count = +o.itemcount || 0;
            this.slots = [];
            this.tops = {};
            this.scroller = $(document.getElementById(String(o.scrollerid)));
            this.scroller.on('scroll', $.ohj.throttle(function () { self.scrolled(); }, +o.scrollthrottle));
            if (this.scroller.length && o.refreshonresize !== false) {
                $.ohj.watchSize(this.scroller[0], function () { self.sized(); });
            }
            this.refresh(this.count, o.contentheight);
            setTimeout(function () { self.sized(); }, 0);
        },
        sized: function () {
            this.fire('sizechanged', [{ viewportHeight: this.scroller.innerHeight() || 0 }]);
            this.scrolled();
        },
        scrolled: function () {
            var s = this.scroller[0];
            this.fire('listscroll', [{ scroll: s ? Math.max(0, Math.round(s.scrollTop - $.ohj.offsetIn(this.el, s).top)) : 0 }]);
        },
        slotOf: function (aIndex) {
            var slot = this.slots[aIndex % this.o.domslots];
            return slot && slot.data('index') === aIndex ? slot : $();
        },
        setItem: function (aSlot, aSelector) {
            var slot = this.slots[aSlot] || (this.slots[aSlot] = $('<div class="ohjdynamiclistgroup-item"></div>')
                .addClass(this.o.listitemcssclass || '').hide().appendTo(this.$el));
            slot.children().each(function () { xappforms.park(this); });
            slot.append($(aSelector));
        },
        showItem: function (aIndex, aX, aY) {
            var slot = this.slots[aIndex % this.o.domslots];
            if (slot) {
                this.tops[aIndex] = +aY;
                slot.data('index', aIndex).stop(true, true).css({ left: +aX, top: +aY + (+this.o.contentoffset || 0) }).show();
            }
        },
        moveItem: function (aIndex, aX, aY, aNoAnimate) {
            var css = { left: +aX, top: +aY + (+this.o.contentoffset || 0) };
            this.tops[aIndex] = +aY;
            if (aNoAnimate === true) { this.slotOf(aIndex).stop(true).css(css); } else { this.slotOf(aIndex).stop(true).animate(css, 200); }
        },
        setItemVisibility: function (aIndex, aVisible) { this.slotOf(aIndex).toggle(!!aVisible); },
        refresh: function (aCount, aContentHeight) {
            var self = this;
            this.count = +aCount || 0;
            $.each(this.slots, function (s, aSlot) { if (aSlot && !(aSlot.data('index') < self.count)) { aSlot.hide(); } });
            this.$el.height((+aContentHeight || 0) + (+this.o.bottommargin || 0) + (+this.o.contentoffset || 0));
            setTimeout(function () { self.scrolled(); }, 0);
        },
        scrollToIndex: function (aIndex) {
            var s = this.scroller[0];
            if (s && this.tops[aIndex] !== undefined) { s.scrollTop = $.ohj.offsetIn(this.el, s).top + this.tops[aIndex]; }
        }
    });
}(jQuery));
