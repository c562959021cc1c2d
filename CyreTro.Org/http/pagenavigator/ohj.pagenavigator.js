/* ohjpagenavigator: shows one of its children (pages) at a time. data: startindex.
   show(index, animation) with animation slide, slideback, zoomin or zoomout (or none);
   event navigate(e, index). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjpagenavigator', {
        defaults: { startindex: 0 },
        init: function () {
            var self = this;
            this.index = +this.o.startindex || 0;
            new window.MutationObserver(function () { self.show(self.index); }).observe(this.el, { childList: true });
            this.show(this.index);
        },
        show: function (aIndex, aAnimation) {
            var page = this.$el.children().removeClass('ohjpagenavigator-current ohjpagenavigator-slide ohjpagenavigator-slideback ohjpagenavigator-zoomin ohjpagenavigator-zoomout')
                .eq(aIndex).addClass('ohjpagenavigator-current');
            if (aAnimation) { page.addClass('ohjpagenavigator-' + String(aAnimation).toLowerCase()); }
            if (aIndex !== this.index) {
                this.index = aIndex;
                this.fire('navigate', [aIndex]);
            }
        }
    });
}(jQuery));
