/* $.ohj.autoscroll(scroller, options): while the pointer moves, the scroller fires
   scrolling(e, top, height): the pointer's distance from the scroller's top and the scroller's
   height, at most every 100 ms. */
(function ($) {
    'use strict';
    $.ohj.autoscroll = function (aScroller) {
        var scroller = $(aScroller), last = 0;
        $(document).on('vmousemove', function (e) {
            var now = new Date().getTime();
            if (scroller.closest('body').length && now - last >= 100) {
                last = now;
                scroller.triggerHandler('scrolling', [Math.round(e.pageY - scroller.offset().top), scroller.innerHeight()]);
            }
        });
    };
}(jQuery));
