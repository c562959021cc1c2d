/* ohjcolumnlayout: lays its children out in columns. data: margin (px between columns and
   items), animate, center, colwidth (px; -1 lets the children's width decide).
   refresh(noAnimate) lays out again and fires refresh. */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjcolumnlayout', {
        defaults: { margin: 10, animate: true, center: true, colwidth: -1 },
        init: function () {
            var self = this;
            $.ohj.watchSize(this.el, function () { self.layout(true); });
            this.layout(true);
        },
        refresh: function (aNoAnimate) {
            this.layout(aNoAnimate);
            this.fire('refresh');
        },
        // Places each child in the shortest column.
        layout: function (aNoAnimate) {
            var o = this.o, m = +o.margin || 0, items = this.$el.children(':visible'),
                w = o.colwidth > 0 ? +o.colwidth : (items.first().outerWidth() || 1),
                cols = Math.max(1, Math.floor((this.$el.width() + m) / (w + m))),
                x = o.center === true ? Math.max(0, (this.$el.width() - (cols * (w + m) - m)) / 2) : 0,
                heights = [], i;
            for (i = 0; i < cols; i++) { heights.push(0); }
            items.each(function () {
                var c = $.inArray(Math.min.apply(Math, heights), heights), e = $(this);
                if (o.colwidth > 0) { e.outerWidth(w); }
                e.css({ position: 'absolute', transition: o.animate === true && !aNoAnimate ? 'left 0.3s, top 0.3s' : '', left: x + c * (w + m), top: heights[c] });
                heights[c] += e.outerHeight() + m;
            });
            this.$el.height(Math.max.apply(Math, heights));
        }
    });
}(jQuery));
