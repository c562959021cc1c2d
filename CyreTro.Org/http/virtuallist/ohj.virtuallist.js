/* ohjvirtuallist: a list that asks for the items it shows. Options horizontalscroll, width,
   height, scrolldelay, itemcount ([n, ...], summed), ongetdata(e, start, end) (end exclusive);
   maxdatacache and maxdomcache are accepted (every item is kept). setItemCount([n]) starts again;
   items are ".ohjvirtuallist-listitem" elements, filled by setXappData (ohj.xapp.js). */
(function ($) {
    'use strict';

    function sum(aCounts) {
        var n = 0;
        $.each($.isArray(aCounts) ? aCounts : [aCounts], function (i, c) { n += +c || 0; });
        return n;
    }

    $.ohj.plugin('ohjvirtuallist', {
        defaults: { horizontalscroll: false, scrolldelay: 100, itemcount: [0], ongetdata: $.noop },
        init: function () {
            var self = this, o = this.o;
            this.$el.css({ width: o.width || '', height: o.height || '' })
                .toggleClass('ohjvirtuallist-horizontal', o.horizontalscroll === true)
                .on('scroll', function () {
                    clearTimeout(self.timer);
                    self.timer = setTimeout(function () { self.request(); }, o.scrolldelay);
                });
            $.ohj.watchSize(this.el, function () { self.request(); });
            this.setItemCount(o.itemcount);
        },
        item: function (aIndex) { return this.$el.children().eq(aIndex); },
        setItemCount: function (aCounts) {
            var n = sum(aCounts), i;
            this.$el.children().each(function () { $(this).children().each(function () { xappforms.park(this); }); });
            this.$el.empty();
            for (i = 0; i < n; i++) { this.$el.append($('<div class="ohjvirtuallist-listitem"></div>').attr('data-index', i)); }
            this.requested = [];
            this.request();
        },
        // Asks once for each run of visible items not asked for yet.
        request: function () {
            var items = this.$el.children(), horizontal = this.o.horizontalscroll === true,
                size = items.length ? (horizontal ? items.eq(0).outerWidth() : items.eq(0).outerHeight()) || 30 : 30,
                from = Math.floor((horizontal ? this.el.scrollLeft : this.el.scrollTop) / size),
                to = Math.min(items.length, from + Math.ceil((horizontal ? this.el.clientWidth : this.el.clientHeight) / size) + 1),
                start = -1, i;
            for (i = from; i <= to; i++) {
                if (i < to && !this.requested[i]) {
                    this.requested[i] = true;
                    if (start < 0) { start = i; }
                } else if (start >= 0) {
                    this.o.ongetdata.call(this.el, $.Event('getdata'), start, i);
                    start = -1;
                }
            }
        }
    });
}(jQuery));
