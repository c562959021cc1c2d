/* ohjdialog: a dialog with a backdrop. data: openbtnselector (a click opens or closes it; not
   while the button has class ohjdialog-disabled, nor once the dialog, having been open, is parked
   in #xappforms-pool: removed from the page), closebtnselector, modal, position ("center" or a
   selector to place it at), anchor (topleft/topright/bottomleft/bottomright: which corner meets
   that element), backdropcssclass, modalclassname, parentselector (where dialog and backdrop go),
   blurselector (blurred while open), delaybackdropclose (ms), autocloseotherdialogs.
   open(), close(), refresh(); events open, close. */
(function ($, window) {
    'use strict';
    var count = 0, layer = 1000;

    $.ohj.plugin('ohjdialog', {
        defaults: { modal: true, position: 'center', parentselector: 'body', delaybackdropclose: 0, autocloseotherdialogs: false },
        init: function () {
            var self = this, o = this.o;
            this.ns = '.ohjdialog' + (++count);
            this.isopen = false;
            this.$el.hide();
            // Seen before the buttons' own handlers, which may stop the click.
            function click(e) {
                var open = o.openbtnselector ? $(e.target).closest(o.openbtnselector) : $();
                if (open.length && !open.hasClass('ohjdialog-disabled') && !(self.shown && self.$el.closest('#xappforms-pool').length)) {
                    if (self.isopen) { self.close(); } else { self.open(); }
                } else if (self.isopen && o.closebtnselector && $(e.target).closest(o.closebtnselector).length) {
                    self.close();
                }
            }
            document.addEventListener('click', click, true);
            $(window).on('vresize' + this.ns, function () { if (self.isopen) { self.refresh(); } });
            this.$el.on('ohjremove', function () { document.removeEventListener('click', click, true); $(window).off(self.ns); });
        },
        open: function () {
            var self = this, o = this.o, parent = $(o.parentselector || 'body').first();
            if (this.isopen) { return; }
            if (!parent.length) { parent = $(document.body); }
            if (o.autocloseotherdialogs === true) {
                $('.ohjdialog-open').not(this.el).each(function () { $(this).data('ohj').close(); });
            }
            this.isopen = true;
            this.shown = true;
            this.backdrop = $('<div class="ohjdialog-backdrop"></div>')
                .addClass(o.backdropcssclass || '').addClass(o.modalclassname || '')
                .toggleClass('ohjdialog-modal', o.modal === true)
                .css('z-index', ++layer)
                .on('vclick', function (e) { self.close(); return $.fn.stopEvent(e); });
            parent.append(this.backdrop, this.$el);
            this.$el.toggleClass('ohjdialog-fixed', parent.is('body')).css('z-index', ++layer).addClass('ohjdialog-open').show();
            if (o.blurselector) { $(o.blurselector).addClass('ohjdialog-blur'); }
            this.refresh();
            // A server statement later in the same batch may append the open dialog elsewhere.
            setTimeout(function () { if (self.isopen && !self.$el.parent().is(parent)) { parent.append(self.$el); } }, 0);
            this.fire('open');
        },
        close: function () {
            var backdrop = this.backdrop, o = this.o;
            if (!this.isopen) { return; }
            this.isopen = false;
            this.$el.removeClass('ohjdialog-open').hide();
            if (o.blurselector) { $(o.blurselector).removeClass('ohjdialog-blur'); }
            setTimeout(function () { backdrop.remove(); }, o.delaybackdropclose || 0);
            this.fire('close');
        },
        refresh: function () {
            var o = this.o, target = o.position && o.position !== 'center' ? $(o.position).first() : $(),
                anchor = String(o.anchor || ''), e = this.$el, parent = e.offsetParent(), r, p, left, top;
            e.removeClass('ohjdialog-center').css({ left: '', top: '' });
            if (!target.length) {
                e.addClass('ohjdialog-center');
                return;
            }
            r = target[0].getBoundingClientRect();
            p = e.hasClass('ohjdialog-fixed') ? { left: 0, top: 0 } : parent[0].getBoundingClientRect();
            left = anchor.indexOf('left') >= 0 ? r.left : anchor.indexOf('right') >= 0 ? r.right - e.outerWidth() : r.left + (r.width - e.outerWidth()) / 2;
            // Above the anchor when asked, or where the dialog does not fit below it.
            top = anchor.indexOf('bottom') === 0 || r.bottom + e.outerHeight() > $(window).height() ? r.top - e.outerHeight() : r.bottom;
            e.css({ left: Math.max(0, Math.min(left, $(window).width() - e.outerWidth())) - p.left, top: Math.max(0, top) - p.top });
        }
    });
}(jQuery, window));
