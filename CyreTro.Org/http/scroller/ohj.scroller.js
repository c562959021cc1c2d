/* ohjscroller: a scrolling area (native scrolling). data: scrolltype (vertical/horizontal),
   touchscroller, pointerscroller (names of the modes the scroller.*.js files register).
   Events scrollstart(e, pos), scrollend(e, pos), scrolling(e, top, height) (see autoscroll).
   On "vresize.<id>" and when its size changes it sends resize [height, width, pos]. */
(function ($, window) {
    'use strict';

    // jQuery Mobile's scrollstart would also fire, without a position; the scroller fires its own.
    $.event.special.scrollstart = {};

    $.ohj.scrollmodes = {};

    $.ohj.plugin('ohjscroller', {
        defaults: { scrolltype: 'vertical', touchscroller: 'native', pointerscroller: 'native' },
        init: function () {
            var self = this, mode = ('ontouchstart' in window) ? this.o.touchscroller : this.o.pointerscroller;
            this.vertical = this.o.scrolltype !== 'horizontal';
            this.$el.addClass(this.vertical ? 'ohjscroller-vertical' : 'ohjscroller-horizontal');
            this.moving = false;
            // The browser's own scrollend carries no position: only the scroller's reaches handlers.
            this.el.addEventListener('scrollend', function (e) { e.stopImmediatePropagation(); }, true);
            this.$el.on('scroll.ohjscroller', function () {
                if (!self.moving) {
                    self.moving = true;
                    self.fire('scrollstart', [self.position()]);
                }
                clearTimeout(self.timer);
                self.timer = setTimeout(function () {
                    self.moving = false;
                    self.fire('scrollend', [self.position()]);
                }, 150);
            });
            $(window).on('vresize.' + this.el.id, function () { self.report(); });
            this.$el.on('ohjremove', function () { $(window).off('vresize.' + self.el.id); });
            $.ohj.watchSize(this.el, function () { self.report(); });
            ($.ohj.scrollmodes[mode] || $.noop)(this);
        },
        report: function () {
            xappforms.tx(this.el.id, 'resize', [['height', this.$el.innerHeight()], ['width', this.$el.innerWidth()], ['pos', this.position()]]);
        },
        position: function () { return Math.round(this.vertical ? this.el.scrollTop : this.el.scrollLeft); },
        setPosition: function (aPosition) {
            if (this.vertical) { this.el.scrollTop = aPosition; } else { this.el.scrollLeft = aPosition; }
        },
        getScrollVerticalPosition: function () { return this.el.scrollTop; },
        disable: function () { this.$el.addClass('ohjscroller-disabled'); },
        enable: function () { this.$el.removeClass('ohjscroller-disabled'); },
        refreshScroller: $.noop,
        scrollToElement: function (aSelector) {
            var e = $(aSelector);
            if (e.length) {
                var at = $.ohj.offsetIn(e, this.el);
                this.setPosition(this.vertical ? at.top : at.left);
            }
        },
        // A step reports where it ended: the autoscroll's come every 150 ms, so no scrollend comes between them.
        scrollVerticallyBy: function (aBy, aSpeed) {
            var self = this;
            this.$el.stop(true).animate({ scrollTop: this.el.scrollTop + aBy }, aSpeed || 0, function () { self.fire('scrollend', [self.position()]); });
        }
    });
}(jQuery, window));
