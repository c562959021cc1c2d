/* ohjswitch: an on/off switch. data: state, onlabel, offlabel. Event toggle(e, state). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjswitch', {
        defaults: { state: false, onlabel: 'ON', offlabel: 'OFF' },
        init: function () {
            var self = this;
            this.state = this.o.state === true;
            this.$el.empty().append('<span class="ohjswitch-track"><span class="ohjswitch-knob"></span></span><span class="ohjswitch-label"></span>');
            this.$el.on('vclick', function () {
                if (!self.$el.hasClass('disabled')) {
                    self.setState(!self.state);
                    self.fire('toggle', [self.state]);
                }
            });
            this.render();
        },
        render: function () {
            this.$el.toggleClass('ohjswitch-on', this.state)
                .find('.ohjswitch-label').text(this.state ? this.o.onlabel : this.o.offlabel);
        },
        // The second argument (silent) is accepted for the callers; setting never fires toggle.
        setState: function (aState) { this.state = !!aState; this.render(); },
        setOnLabel: function (aLabel) { this.o.onlabel = aLabel; this.render(); },
        setOffLabel: function (aLabel) { this.o.offlabel = aLabel; this.render(); }
    });
}(jQuery));
