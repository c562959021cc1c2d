/* ohjtextbox: a text input. data: placeholder, type (input/textarea), inputtype, inputcssclass,
   tabindex, confirm (adds okbutton and cancelbutton html), throttle (ms), bluronbodyclick.
   setText(text), setPlaceholder(text), setValid(bool), enable(), disable(), focus(), blur().
   Events ohjtextboxchange, ohjtextboxthrottledchange, ohjtextboxenter, ohjtextboxblur (e, value). */
(function ($, window) {
    'use strict';
    $.ohj.plugin('ohjtextbox', {
        defaults: { placeholder: '', type: 'input', inputtype: 'text', confirm: false, throttle: 500, bluronbodyclick: false },
        init: function () {
            var self = this, o = this.o, input;
            input = o.type === 'textarea' ? $('<textarea></textarea>') : $('<input>').attr('type', o.inputtype || 'text');
            this.input = input.addClass('ohjtextbox-input').addClass(o.inputcssclass || '')
                .attr('placeholder', o.placeholder);
            if (o.tabindex !== undefined && o.tabindex !== '') { input.attr('tabindex', o.tabindex); }
            this.$el.empty().append(input);
            if (o.confirm === true) {
                this.$el.append($(o.okbutton || '<div class="ohjtextbox-ok">OK</div>').addClass('ohjtextbox-ok'),
                    $(o.cancelbutton || '<div class="ohjtextbox-cancel">Cancel</div>').addClass('ohjtextbox-cancel'));
                this.$el.on('vclick', '.ohjtextbox-ok', function (e) { self.fire('ohjtextboxenter', [input.val()]); return $.fn.stopEvent(e); });
                this.$el.on('vclick', '.ohjtextbox-cancel', function (e) { self.setText(self.saved || ''); input.blur(); return $.fn.stopEvent(e); });
            }
            if ($.fn.placeholder) { input.placeholder(); }
            input.on('focus', function () { self.saved = input.val(); self.$el.addClass('ohjtextbox-focus'); })
                .on('input', function () {
                    var value = input.val();
                    self.fire('ohjtextboxchange', [value]);
                    clearTimeout(self.timer);
                    self.timer = setTimeout(function () { self.fire('ohjtextboxthrottledchange', [value]); }, +o.throttle);
                })
                .on('keydown', function (e) {
                    if (e.which === 13 && o.type !== 'textarea') {
                        self.fire('ohjtextboxenter', [input.val()]);
                        return $.fn.stopEvent(e);
                    }
                })
                .on('blur', function () { self.$el.removeClass('ohjtextbox-focus'); self.fire('ohjtextboxblur', [input.val()]); });
            function outside(e) { if (!$.contains(self.el, e.target)) { input.blur(); } }
            function unfocused(e, aFocus) { if (!aFocus) { input.blur(); } }
            if (o.bluronbodyclick === true) {
                $(document).on('vclick', outside);
            }
            $(window).on('vfocus', unfocused);
            this.$el.on('ohjremove', function () { $(document).off('vclick', outside); $(window).off('vfocus', unfocused); });
        },
        setText: function (aText) { this.input.val(aText); },
        setPlaceholder: function (aText) { this.input.attr('placeholder', aText); },
        setValid: function (aValid) { this.$el.toggleClass('ohjtextbox-invalid', !aValid); },
        disable: function () { this.input.prop('disabled', true); this.$el.addClass('disabled'); },
        enable: function () { this.input.prop('disabled', false); this.$el.removeClass('disabled'); },
        focus: function () { this.input.focus(); },
        blur: function () { this.input.blur(); }
    });
}(jQuery, window));
