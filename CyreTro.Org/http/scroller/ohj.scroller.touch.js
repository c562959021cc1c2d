/* Scroll mode "iscroll": native touch scrolling with momentum. */
jQuery.ohj.scrollmodes.iscroll = function (aScroller) {
    'use strict';
    aScroller.$el.addClass('ohjscroller-touch');
};
