/* Scroll mode "touchv5": touch scrolling with momentum, without showing scroll bars. */
jQuery.ohj.scrollmodes.touchv5 = function (aScroller) {
    'use strict';
    aScroller.$el.addClass('ohjscroller-touch ohjscroller-nobar');
};
