/* ohjdatalist: a scrolling grid of fixed-size items that asks for the items it shows.
   data: height, itemheight, itemwidth (0: one per row), itemcount, scrollthrottle (ms),
   lookahead (rows), listitemcssclass, bottommargin; rendertimer and renderbatchsize are
   accepted (items are made at once). Option getdata(start, end, forward) (end exclusive).
   refresh(count), setScrollPosition(y), setXappData (ohj.xapp.js); event scrollend(e, x, y). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjdatalist', {
        defaults: { itemheight: 30, itemwidth: 0, itemcount: 0, scrollthrottle: 50, lookahead: 2, bottommargin: 0, getdata: $.noop },
        init: function () {
            var self = this;
            this.$el.css('height', this.o.height || '');
            this.inner = $('<div class="ohjdatalist-inner"></div>').appendTo(this.$el);
            this.last = 0;
            this.$el.on('scroll', $.ohj.throttle(function () { self.request(); }, +this.o.scrollthrottle))
                .on('scroll', function () {
                    clearTimeout(self.timer);
                    self.timer = setTimeout(function () { self.fire('scrollend', [self.el.scrollLeft, self.el.scrollTop]); }, 150);
                });
            $.ohj.watchSize(this.el, function () { self.layout(); self.request(); });
            this.refresh(this.o.itemcount);
        },
        perRow: function () {
            return this.o.itemwidth > 0 ? Math.max(1, Math.floor(this.inner.width() / this.o.itemwidth)) : 1;
        },
        item: function (aIndex) {
            var item = this.inner.children('[data-index="' + aIndex + '"]');
            if (!item.length) {
                item = $('<div class="ohjdatalist-item"></div>').addClass(this.o.listitemcssclass || '')
                    .attr('data-index', aIndex).appendTo(this.inner);
                this.place(item);
            }
            return item;
        },
        place: function (aItem) {
            var o = this.o, n = this.perRow(), i = +aItem.attr('data-index');
            aItem.css({ top: Math.floor(i / n) * o.itemheight, left: o.itemwidth > 0 ? (i % n) * o.itemwidth : 0,
                height: o.itemheight, width: o.itemwidth > 0 ? o.itemwidth : '100%' });
        },
        layout: function () {
            var self = this;
            this.inner.height(Math.ceil(this.count / this.perRow()) * this.o.itemheight + (+this.o.bottommargin || 0));
            this.inner.children().each(function () { self.place($(this)); });
        },
        // Asks for the rows in view (and "lookahead" more) not asked for yet.
        request: function () {
            var o = this.o, n = this.perRow(), top = this.el.scrollTop, forward = top >= this.last,
                first = Math.max(0, Math.floor(top / o.itemheight) - (forward ? 0 : +o.lookahead)),
                rows = Math.ceil(this.el.clientHeight / o.itemheight) + (+o.lookahead),
                end = Math.min(this.count, (first + rows + 1) * n), start = -1, i;
            this.last = top;
            for (i = first * n; i <= end; i++) {
                if (i < end && !this.requested[i]) {
                    this.requested[i] = true;
                    if (start < 0) { start = i; }
                } else if (start >= 0) {
                    o.getdata.call(this.el, start, i, forward);
                    start = -1;
                }
            }
        },
        refresh: function (aCount) {
            this.count = +aCount || 0;
            this.requested = [];
            this.inner.children().each(function () {
                $(this).children().each(function () { xappforms.park(this); });
            }).remove();
            this.layout();
            this.request();
        },
        setScrollPosition: function (aY) { this.el.scrollTop = aY; }
    });
}(jQuery));
