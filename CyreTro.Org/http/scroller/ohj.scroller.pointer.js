/* Scroll mode "pointer": the content can also be dragged with the mouse. */
jQuery.ohj.scrollmodes.pointer = function (aScroller) {
    'use strict';
    var $ = jQuery, el = aScroller.el;
    aScroller.$el.addClass('ohjscroller-pointer').on('vmousedown', function (e) {
        var x = e.pageX, y = e.pageY, left = el.scrollLeft, top = el.scrollTop;
        $(document).on('vmousemove.ohjpointer', function (m) {
            el.scrollLeft = left - (m.pageX - x);
            el.scrollTop = top - (m.pageY - y);
        }).one('vmouseup', function () { $(document).off('vmousemove.ohjpointer'); });
    });
};
