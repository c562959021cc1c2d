/* ohjpagedlist: lays its children out as a grid, one page of it at a time. data: itemwidth,
   itemheight, margin, mincolumns, widthpadding, center, prevbtnselector, nextbtnselector,
   indicatorselector, touchswipeable. refresh() lays out again. */
(function ($, window) {
    'use strict';
    $.ohj.plugin('ohjpagedlist', {
        defaults: { itemwidth: 100, itemheight: 100, margin: 10, mincolumns: 1, widthpadding: 0, center: true, touchswipeable: true },
        init: function () {
            var self = this, o = this.o;
            this.page = 0;
            if (o.prevbtnselector) { $(document).on('vclick', o.prevbtnselector, function () { self.go(self.page - 1); }); }
            if (o.nextbtnselector) { $(document).on('vclick', o.nextbtnselector, function () { self.go(self.page + 1); }); }
            if (o.touchswipeable === true) {
                this.$el.on('swipeleft', function () { self.go(self.page + 1); }).on('swiperight', function () { self.go(self.page - 1); });
            }
            $.ohj.watchSize(this.el, function () { self.refresh(); });
            new window.MutationObserver(function () { self.refresh(); }).observe(this.el, { childList: true });
            this.refresh();
        },
        go: function (aPage) {
            if (aPage >= 0 && aPage < this.pages) {
                this.page = aPage;
                this.refresh();
            }
        },
        refresh: function () {
            var self = this, o = this.o, m = +o.margin, iw = +o.itemwidth + m, ih = +o.itemheight + m,
                cols = Math.max(+o.mincolumns || 1, Math.floor((this.$el.width() - o.widthpadding + m) / iw)),
                rows = Math.max(1, Math.floor((this.$el.height() + m) / ih)), per = cols * rows,
                x = o.center === true ? Math.max(0, (this.$el.width() - cols * iw + m) / 2) : 0,
                items = this.$el.children(), i, dots;
            this.pages = Math.max(1, Math.ceil(items.length / per));
            this.page = Math.min(this.page, this.pages - 1);
            items.each(function (n) {
                var k = n - self.page * per;
                $(this).toggle(k >= 0 && k < per)
                    .css({ position: 'absolute', left: x + (k % cols) * iw, top: Math.floor(k / cols) * ih });
            });
            if (o.prevbtnselector) { $(o.prevbtnselector).toggleClass('ohjcarousel-nav-inactive', this.page <= 0); }
            if (o.nextbtnselector) { $(o.nextbtnselector).toggleClass('ohjcarousel-nav-inactive', this.page >= this.pages - 1); }
            if (o.indicatorselector) {
                dots = $(o.indicatorselector).empty();
                for (i = 0; i < this.pages; i++) { dots.append($('<span class="ohjpagedlist-indicator"></span>').toggleClass('active', i === this.page)); }
            }
        }
    });
}(jQuery, window));
