/* $.ohj.autoscroll(scroller, options): while the pointer moves within options.boundary (the
   server's AutoScrollBoundarySizePercent, a fraction of the height) of the scroller's top or bottom
   and the scroller can still scroll that way, the scroller fires
   scrolling(e, top, height): the pointer's distance from the scroller's top and the scroller's
   height, at most every 100 ms; on leaving such an edge it fires once with the middle. */
(function ($) {
    'use strict';
    $.ohj.autoscroll = function (aScroller, aOptions) {
        var scroller = $(aScroller), last = 0, edge = false;
        $(document).on('vmousemove', function (e) {
            var now = new Date().getTime(), s = scroller[0], top, height, zone, canScroll;
            if (!scroller.closest('body').length || now - last < 100) { return; }
            top = Math.round(e.pageY - scroller.offset().top);
            height = scroller.innerHeight();
            zone = height * aOptions.boundary;
            canScroll = (top < zone && s.scrollTop > 0) || (top > height - zone && s.scrollTop + s.clientHeight < s.scrollHeight);
            if (!canScroll && !edge) { return; }
            last = now;
            edge = canScroll;
            scroller.triggerHandler('scrolling', [canScroll ? top : Math.round(height / 2), height]);
        });
    };
}(jQuery));
