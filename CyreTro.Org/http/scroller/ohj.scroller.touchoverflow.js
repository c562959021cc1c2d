/* Scroll mode "touchoverflow": overflow scrolling with momentum on touch screens. */
jQuery.ohj.scrollmodes.touchoverflow = function (aScroller) {
    'use strict';
    aScroller.$el.addClass('ohjscroller-touch');
};
