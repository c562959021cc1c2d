/* Scroll mode "native": the browser's own scrolling and scroll bars. */
jQuery.ohj.scrollmodes['native'] = function (aScroller) {
    'use strict';
    aScroller.$el.addClass('ohjscroller-native');
};
