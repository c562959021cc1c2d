/* ohjindexmap: a bar of letters (data-elements) for jumping in a list; data-index holds the list
   index where each letter starts. data: vertical, position (left/right/top/bottom),
   fontsizefiddle, maxfontsize, minfontsize. refresh() sizes the letters to the bar.
   Event ohjindexchange(e, index) when a letter is pressed or dragged over. */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjindexmap', {
        defaults: { elements: '#ABCDEFGHIJKLMNOPQRSTUVWXYZ+', vertical: true, position: 'right', index: [], fontsizefiddle: 0.8, maxfontsize: 30, minfontsize: 10 },
        init: function () {
            var self = this, o = this.o, last = null;
            this.$el.addClass('ohjindexmap-' + o.position).toggleClass('ohjindexmap-vertical', o.vertical !== false).empty();
            $.each(String(o.elements).split(''), function (i, aLetter) {
                self.$el.append($('<span class="ohjindexmap-element"></span>').text(aLetter)
                    .toggleClass('ohjindexmap-empty', o.index[i] === undefined));
            });
            function pick(e) {
                var at = document.elementFromPoint(e.clientX, e.clientY), i = self.$el.children().index(at);
                if (i >= 0 && i !== last && o.index[i] !== undefined) {
                    last = i;
                    self.fire('ohjindexchange', [o.index[i]]);
                }
            }
            this.$el.on('vmousedown', function (e) {
                last = null;
                pick(e);
                $(document).on('vmousemove.ohjindexmap', function (m) { pick(m); return $.fn.stopEvent(m); })
                    .one('vmouseup', function () { $(document).off('vmousemove.ohjindexmap'); });
                return $.fn.stopEvent(e);
            });
            $.ohj.watchSize(this.el, function () { self.refresh(); });
        },
        refresh: function () {
            var o = this.o, n = this.$el.children().length || 1,
                room = (o.vertical !== false ? this.$el.height() : this.$el.width()) / n * o.fontsizefiddle;
            this.$el.css('font-size', Math.max(o.minfontsize, Math.min(o.maxfontsize, Math.floor(room))) + 'px');
        }
    });
}(jQuery));
