/* ohjdynamiclist: a long list inside a scroller (data-scrollerid) shown through a ring of
   "domslots" reusable items; item i uses slot i % domslots. data: itemheight, itemwidth (0: one
   per row), autofit (stretch items to fill a row), itemcount, listitemcssclass, bottommargin,
   scrollthrottle, refreshonresize; height, rendertimer, pointerscroller, touchscroller,
   preservescrollposition and contentoffset (what lies above the list in the scroller, which
   scrolled() measures) are accepted. setItem(slot, selector) puts a control
   into a slot, showItem(i) shows item i in its slot, refresh(count, position),
   scrollToIndex(i). Event listscroll(e, {start, end, velocity}) (end exclusive, px/s). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjdynamiclist', {
        defaults: { itemheight: 50, itemwidth: 0, itemcount: 0, domslots: 50, scrollthrottle: 50, bottommargin: 0, contentoffset: 0, refreshonresize: true, autofit: false },
        init: function () {
            var self = this, o = this.o;
            this.count = +o.itemcount || 0;
            this.slots = [];
            this.scroller = $(document.getElementById(String(o.scrollerid)));
            this.lastTop = 0;
            this.lastTime = new Date().getTime();
            this.scroller.on('scroll', $.ohj.throttle(function () { self.scrolled(); }, +o.scrollthrottle));
            $.ohj.watchSize(this.el, function () {
                self.layout();
                if (o.refreshonresize !== false) { self.scrolled(); }
            });
            this.layout();
            setTimeout(function () { self.scrolled(); }, 0);
        },
        perRow: function () {
            return this.o.itemwidth > 0 ? Math.max(1, Math.floor(this.$el.width() / this.o.itemwidth)) : 1;
        },
        slot: function (aSlot) {
            return this.slots[aSlot] || (this.slots[aSlot] = $('<div class="ohjdynamiclist-item"></div>')
                .addClass(this.o.listitemcssclass || '').hide().appendTo(this.$el));
        },
        place: function (aSlot) {
            var o = this.o, i = aSlot.data('index'), n = this.perRow(),
                w = o.itemwidth > 0 ? (o.autofit === true ? this.$el.width() / n : +o.itemwidth) : this.$el.width();
            aSlot.css({ top: Math.floor(i / n) * o.itemheight, left: (i % n) * w, width: w, height: +o.itemheight });
        },
        layout: function () {
            var self = this;
            this.$el.height(Math.ceil(this.count / this.perRow()) * this.o.itemheight + (+this.o.bottommargin || 0));
            $.each(this.slots, function (s, aSlot) { if (aSlot && aSlot.data('index') !== undefined) { self.place(aSlot); } });
        },
        // Tells the server which items are in view.
        scrolled: function () {
            var o = this.o, n = this.perRow(), s = this.scroller[0], now = new Date().getTime(),
                top = s ? s.scrollTop - $.ohj.offsetIn(this.el, s).top : 0,
                height = s ? s.clientHeight : this.$el.height(),
                start = Math.max(0, Math.floor(top / o.itemheight) * n),
                end = Math.min(this.count, Math.ceil((top + height) / o.itemheight) * n),
                velocity = Math.round((top - this.lastTop) * 1000 / Math.max(1, now - this.lastTime));
            this.lastTop = top;
            this.lastTime = now;
            this.fire('listscroll', [{ start: start, end: Math.max(start, end), velocity: velocity }]);
        },
        setItem: function (aSlot, aSelector) {
            var slot = this.slot(aSlot);
            slot.children().each(function () { xappforms.park(this); });
            slot.append($(aSelector));
        },
        showItem: function (aIndex) {
            var slot = this.slot(aIndex % this.o.domslots);
            slot.data('index', aIndex).toggle(aIndex < this.count);
            this.place(slot);
        },
        refresh: function (aCount) {
            var self = this;
            this.count = +aCount || 0;
            $.each(this.slots, function (s, aSlot) { if (aSlot && !(aSlot.data('index') < self.count)) { aSlot.hide(); } });
            this.layout();
            setTimeout(function () { self.scrolled(); }, 0);
        },
        scrollToIndex: function (aIndex) {
            var s = this.scroller[0];
            if (s) { s.scrollTop = $.ohj.offsetIn(this.el, s).top + Math.floor(aIndex / this.perRow()) * this.o.itemheight; }
        }
    });
}(jQuery));
