/* ohjaccordion: a container whose height (set with jQuery's height()) changes smoothly. */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjaccordion', {
        init: function () { this.$el.css({ overflow: 'hidden', transition: 'height 0.3s' }); }
    });
}(jQuery));
