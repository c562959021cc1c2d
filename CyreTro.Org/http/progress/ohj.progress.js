/* ohjprogress: a progress bar, or a ring when data-circular is true. data: value, maxvalue.
   setProgress(value), setMaxValue(value), setIndeterminate(bool), setDisabled(bool). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjprogress', {
        defaults: { circular: false, value: 0, maxvalue: 100 },
        init: function () {
            this.value = +this.o.value;
            this.max = +this.o.maxvalue;
            this.$el.toggleClass('ohjprogress-circular', this.o.circular === true)
                .empty().append('<div class="ohjprogress-fill"></div>');
            this.render();
        },
        render: function () {
            var p = this.max > 0 ? Math.min(100, Math.max(0, this.value * 100 / this.max)) : 0;
            if (this.o.circular === true) {
                this.$el.css('background', 'conic-gradient(currentColor ' + p + '%, transparent 0)');
            } else {
                this.$el.children('.ohjprogress-fill').css('width', p + '%');
            }
        },
        setProgress: function (aValue) { this.value = +aValue; this.render(); },
        setMaxValue: function (aValue) { this.max = +aValue; this.render(); },
        setIndeterminate: function (aOn) { this.$el.toggleClass('ohjprogress-indeterminate', !!aOn); },
        setDisabled: function (aOn) { this.$el.toggleClass('disabled', !!aOn); }
    });
}(jQuery));
