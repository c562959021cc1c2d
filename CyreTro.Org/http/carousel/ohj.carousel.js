/* ohjcarousel: shows one child (slide) at a time. data: speed (ms), startindex, mouseswipeable,
   touchswipeable, prevbtnselector, nextbtnselector, indicatorselector. next(), prev().
   Events beforechange(e, slide, index), change(e, slide, index). */
(function ($, window) {
    'use strict';
    $.ohj.plugin('ohjcarousel', {
        defaults: { speed: 300, startindex: 0, mouseswipeable: false, touchswipeable: true },
        init: function () {
            var self = this, o = this.o, touch = 'ontouchstart' in window;
            this.index = +o.startindex || 0;
            if (o.prevbtnselector) { $(document).on('vclick', o.prevbtnselector, function () { self.prev(); }); }
            if (o.nextbtnselector) { $(document).on('vclick', o.nextbtnselector, function () { self.next(); }); }
            if ((touch && o.touchswipeable === true) || (!touch && o.mouseswipeable === true)) {
                this.$el.on('swipeleft', function () { self.next(); }).on('swiperight', function () { self.prev(); });
            }
            new window.MutationObserver(function () { self.show(); }).observe(this.el, { childList: true });
            this.show();
        },
        slides: function () { return this.$el.children(); },
        go: function (aIndex) {
            var slide = this.slides().eq(aIndex);
            if (aIndex < 0 || !slide.length || aIndex === this.index) { return; }
            this.fire('beforechange', [slide[0], aIndex]);
            this.index = aIndex;
            this.show(true);
            this.fire('change', [slide[0], aIndex]);
        },
        next: function () { this.go(this.index + 1); },
        prev: function () { this.go(this.index - 1); },
        show: function (aAnimate) {
            var o = this.o, slides = this.slides(), n = slides.length, i, dots;
            slides.not(slides.eq(this.index)).removeClass('ohjcarousel-current').hide();
            slides.eq(this.index).addClass('ohjcarousel-current').stop(true, true).fadeIn(aAnimate ? +o.speed : 0);
            if (o.prevbtnselector) { $(o.prevbtnselector).toggleClass('ohjcarousel-nav-inactive', this.index <= 0); }
            if (o.nextbtnselector) { $(o.nextbtnselector).toggleClass('ohjcarousel-nav-inactive', this.index >= n - 1); }
            if (o.indicatorselector) {
                dots = $(o.indicatorselector).empty();
                for (i = 0; i < n; i++) { dots.append($('<span class="ohjcarousel-indicator"></span>').toggleClass('active', i === this.index)); }
            }
        }
    });
}(jQuery, window));
