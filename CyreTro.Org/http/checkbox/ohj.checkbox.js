/* ohjcheckbox: a box that is ticked or not. data: toggled, checkedcssclass, uncheckedcssclass,
   tabindex. setToggle(bool), disable(), enable(). Event ohjcheckboxchanged(e, toggled) when
   clicked; the click also reaches the row around it (queue rows select on it). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjcheckbox', {
        defaults: { toggled: false, checkedcssclass: 'ohjcheckbox-checked', uncheckedcssclass: 'ohjcheckbox-unchecked' },
        init: function () {
            var self = this;
            if (this.o.tabindex !== undefined && this.o.tabindex !== '') { this.$el.attr('tabindex', this.o.tabindex); }
            this.$el.on('vclick', function (e) {
                if (!self.$el.hasClass('disabled')) {
                    self.setToggle(!self.toggled);
                    self.fire('ohjcheckboxchanged', [self.toggled]);
                }
            });
            this.setToggle(this.o.toggled === true);
        },
        setToggle: function (aToggled) {
            this.toggled = !!aToggled;
            this.$el.toggleClass(this.o.checkedcssclass, this.toggled).toggleClass(this.o.uncheckedcssclass, !this.toggled);
        },
        disable: function () { this.$el.addClass('disabled'); },
        enable: function () { this.$el.removeClass('disabled'); }
    });
}(jQuery));
