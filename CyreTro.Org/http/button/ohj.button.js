/* ohjbutton: a clickable element. data: tabindex. Enter or space clicks it. */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjbutton', {
        init: function () {
            var self = this;
            if (this.o.tabindex !== undefined && this.o.tabindex !== '') { this.$el.attr('tabindex', this.o.tabindex); }
            this.$el.on('keydown', function (e) {
                if ((e.which === 13 || e.which === 32) && !self.$el.hasClass('disabled')) {
                    e.preventDefault();
                    self.$el.trigger('vclick');
                }
            });
        },
        disable: function () { this.$el.addClass('disabled'); },
        enable: function () { this.$el.removeClass('disabled'); }
    });
}(jQuery));
