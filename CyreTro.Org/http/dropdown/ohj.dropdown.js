/* ohjdropdown: a label that opens a list of items. data: setlabelonselected, fullscreen,
   direction (down/up), maxitems, usenativescrollerondesktop. Its children are an <a> holding
   .ohjdropdown-label and .ohjdropdown-caret. setLabel(text), setItems(json text of
   [{value, name}]), setValue(value, silent). Events open(e), change(e, item, value, name). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjdropdown', {
        defaults: { setlabelonselected: true, fullscreen: false, direction: 'down', maxitems: 0 },
        init: function () {
            var self = this, o = this.o;
            this.items = [];
            this.list = $('<ul class="ohjdropdown-list"></ul>').hide().appendTo(this.$el);
            this.$el.addClass('ohjdropdown-' + (o.direction === 'up' ? 'up' : 'down'))
                .toggleClass('ohjdropdown-fullscreen', o.fullscreen === true);
            if (o.maxitems > 0) { this.list.css('max-height', (o.maxitems * 2.5) + 'em'); }
            this.$el.children('a').on('vclick', function (e) {
                if (!self.$el.hasClass('disabled')) {
                    if (self.list.is(':visible')) { self.close(); } else { self.open(); }
                }
                return $.fn.stopEvent(e);
            });
            this.list.on('vclick', 'li', function (e) {
                var item = self.items[+$(this).attr('data-index')];
                self.select(item);
                self.close();
                self.fire('change', [item, item.value, item.name]);
                return $.fn.stopEvent(e);
            });
        },
        open: function () {
            var self = this;
            this.list.show();
            this.$el.addClass('ohjdropdown-open');
            $(document).on('vclick.ohjdropdown', function () { self.close(); });
            this.fire('open');
        },
        close: function () {
            this.list.hide();
            this.$el.removeClass('ohjdropdown-open');
            $(document).off('vclick.ohjdropdown');
        },
        select: function (aItem) {
            this.list.children().removeClass('ohjdropdown-selected')
                .eq($.inArray(aItem, this.items)).addClass('ohjdropdown-selected');
            if (this.o.setlabelonselected === true) { this.setLabel(aItem.name); }
        },
        setLabel: function (aText) { this.$el.find('.ohjdropdown-label').first().text(aText); },
        setItems: function (aJson) {
            var self = this;
            this.items = typeof aJson === 'string' ? JSON.parse(aJson) : aJson;
            this.list.empty();
            $.each(this.items, function (i, aItem) {
                self.list.append($('<li></li>').attr('data-index', i).text(aItem.name));
            });
        },
        setValue: function (aValue) {
            var self = this;
            $.each(this.items, function (i, aItem) {
                if (String(aItem.value) === String(aValue)) { self.select(aItem); }
            });
        }
    });
}(jQuery));
