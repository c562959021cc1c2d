/* Small jQuery helpers the controls call. */
(function ($) {
    'use strict';

    $.ohj = $.ohj || {};

    // Used as $.fn.stopEvent(e) from event handlers: the event goes no further.
    $.fn.stopEvent = function (aEvent) {
        aEvent.preventDefault();
        aEvent.stopPropagation();
        return false;
    };

    // Links in server text are shown as plain text.
    $.fn.removeLinks = function () {
        this.find('a').each(function () { $(this).replaceWith($(this).contents()); });
        return this;
    };

    $.fn.preventPropagation = function (aEvents) {
        return this.on(aEvents, function (e) { e.stopPropagation(); });
    };

    $.fn.preloadImages = function (aUris) {
        $.each(aUris || [], function (i, aUri) { new Image().src = aUri; });
    };

    // Elements with these classes load their background images before they are needed.
    $.fn.preloadCss = function (aClasses) {
        var box = $('#ohjpreload');
        if (!box.length) { box = $('<div id="ohjpreload" class="ohjpreload"></div>').appendTo(document.body); }
        $.each(aClasses || [], function (i, aClass) { $('<div></div>').addClass(aClass).appendTo(box); });
    };

    $.fn.moveElementPosition = function (aX, aY) {
        return this.css('transform', 'translate(' + aX + 'px,' + aY + 'px)');
    };

    // Top and left of aElement inside the scrolled content of aScroller.
    $.ohj.offsetIn = function (aElement, aScroller) {
        var e = $(aElement)[0].getBoundingClientRect(), s = $(aScroller)[0];
        var r = s.getBoundingClientRect();
        return { top: e.top - r.top + s.scrollTop, left: e.left - r.left + s.scrollLeft };
    };

    // Calls aCallback when the element's size changes (the window's size too where the browser
    // cannot watch elements).
    $.ohj.watchSize = function (aElement, aCallback) {
        var w = -1, h = -1;
        function check() {
            if (aElement.offsetWidth !== w || aElement.offsetHeight !== h) {
                w = aElement.offsetWidth;
                h = aElement.offsetHeight;
                aCallback();
            }
        }
        if (window.ResizeObserver) { new window.ResizeObserver(check).observe(aElement); } else { $(window).on('vresize', check); }
    };

    // Calls aFunction at most once per aWait ms, and once more after the last call; cancel() drops that one.
    $.ohj.throttle = function (aFunction, aWait) {
        var last = 0, timer = null, throttled = function () {
            var self = this, args = arguments, now = new Date().getTime();
            clearTimeout(timer);
            if (now - last >= aWait) {
                last = now;
                aFunction.apply(self, args);
            } else {
                timer = setTimeout(function () { last = new Date().getTime(); aFunction.apply(self, args); }, aWait);
            }
        };
        throttled.cancel = function () { clearTimeout(timer); };
        return throttled;
    };
}(jQuery));
