/* $.ohj.position(element, container, {positioningtype, refreshonwindowresize}): sizes and centres
   an element (an image) in its container, kept as the element's data('ohj-position').
   Types: centerscaledandclipped (covers the container), centerscalednoclip, contain and
   dimensionschange (fit inside it).
   setPositioningType(type), refresh(), destroy(). */
(function ($, window) {
    'use strict';
    var count = 0;

    $.ohj.position = function (aElement, aContainer, aOptions) {
        var self = this;
        this.$el = $(aElement);
        this.container = $(aContainer);
        this.type = aOptions.positioningtype;
        this.ns = '.ohjposition' + (++count);
        this.$el.data('ohj-position', this).on('load' + this.ns, function () { self.refresh(); });
        if (aOptions.refreshonwindowresize) { $(window).on('vresize' + this.ns, function () { self.refresh(); }); }
        if (this.container.length) { $.ohj.watchSize(this.container[0], function () { self.refresh(); }); }
        this.refresh();
    };

    $.ohj.position.prototype = {
        setPositioningType: function (aType) { this.type = aType; this.refresh(); },
        refresh: function () {
            var e = this.$el, el = e[0], cw = this.container.width(), ch = this.container.height(), w, h, s;
            if (!el || this.destroyed) { return; }
            w = el.naturalWidth || e.width();
            h = el.naturalHeight || e.height();
            if (!w || !h || !cw || !ch) { return; }
            s = this.type === 'centerscaledandclipped' ? Math.max(cw / w, ch / h) : Math.min(cw / w, ch / h);
            // An absolute element is placed from the container's padding box.
            e.css({ position: 'absolute', width: w * s, height: h * s,
                left: (cw - w * s) / 2 + parseFloat(this.container.css('padding-left')),
                top: (ch - h * s) / 2 + parseFloat(this.container.css('padding-top')) });
            this.container.toggleClass('ohjposition-clip', this.type === 'centerscaledandclipped');
        },
        destroy: function () {
            this.destroyed = true;
            this.$el.off(this.ns).removeData('ohj-position').css({ position: '', width: '', height: '', left: '', top: '' });
            $(window).off(this.ns);
        }
    };
}(jQuery, window));
