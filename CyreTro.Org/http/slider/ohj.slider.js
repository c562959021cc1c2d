/* ohjslider: a horizontal slider. data: minvalue, maxvalue, step, value. setValue, setMinValue,
   setMaxValue, setLabel(text), setReadonly(bool), setIndeterminate(bool).
   Events ohjdragstart, ohjdragging, ohjdragend (e, value). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjslider', {
        defaults: { minvalue: 0, maxvalue: 100, step: 1, value: 0 },
        init: function () {
            var self = this;
            this.value = +this.o.value;
            this.readonly = false;
            this.$el.empty().append('<div class="ohjslider-track"><div class="ohjslider-fill"></div><div class="ohjslider-handle"></div></div><div class="ohjslider-label"></div>');
            this.$el.on('vmousedown', function (e) {
                if (self.readonly || self.$el.hasClass('disabled')) { return; }
                self.dragging = true;
                self.fire('ohjdragstart', [self.at(e)]);
                var drag = $.ohj.throttle(function (aValue) { self.fire('ohjdragging', [aValue]); }, 100);
                $(document).on('vmousemove.ohjslider', function (m) {
                    drag(self.at(m));
                    return $.fn.stopEvent(m);
                }).one('vmouseup', function (u) {
                    drag.cancel();
                    $(document).off('vmousemove.ohjslider');
                    self.dragging = false;
                    self.$el.find('.ohjslider-label').text('');
                    self.fire('ohjdragend', [self.at(u)]);
                });
                return $.fn.stopEvent(e);
            });
            this.render();
        },
        // The value under the pointer, kept and shown.
        at: function (aEvent) {
            var o = this.o, track = this.$el.find('.ohjslider-track'), w = track.width() || 1,
                f = Math.min(1, Math.max(0, (aEvent.pageX - track.offset().left) / w)),
                step = +o.step || 1;
            this.value = Math.round((+o.minvalue + f * (o.maxvalue - o.minvalue)) / step) * step;
            this.render();
            return this.value;
        },
        render: function () {
            var o = this.o, range = o.maxvalue - o.minvalue,
                f = range > 0 ? Math.min(1, Math.max(0, (this.value - o.minvalue) / range)) : 0;
            this.$el.find('.ohjslider-fill').css('width', (f * 100) + '%');
            this.$el.find('.ohjslider-handle').css('left', (f * 100) + '%');
        },
        // The server's value does not move the handle while it is being dragged.
        setValue: function (aValue) { if (!this.dragging) { this.value = +aValue; this.render(); } },
        setMinValue: function (aValue) { this.o.minvalue = +aValue; this.render(); },
        setMaxValue: function (aValue) { this.o.maxvalue = +aValue; this.render(); },
        // The label tells the time under the handle while it is dragged; it is cleared when let go.
        setLabel: function (aText) { if (this.dragging) { this.$el.find('.ohjslider-label').text(aText); } },
        setReadonly: function (aReadonly) { this.readonly = !!aReadonly; this.$el.toggleClass('ohjslider-readonly', this.readonly); },
        setIndeterminate: function (aOn) { this.$el.toggleClass('ohjslider-indeterminate', !!aOn); }
    });
}(jQuery));
