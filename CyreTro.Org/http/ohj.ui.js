/* The ohj plugin model, and the custom events vresize, overflow, ohjremove and vmousedownmove. */
(function ($, window) {
    'use strict';

    window.ohjui = window.ohjui || {};

    function fire(aEvent, aArgs) { return this.$el.triggerHandler(aEvent, aArgs); }

    // $.ohj.plugin(name, prototype) makes $(sel)[name](options). The options are the prototype's
    // defaults, then the element's data-* values, then the given ones; an "extend" option mixes
    // more members into the instance. The instance is kept as data('ohj') and init() is called.
    $.ohj.plugin = function (aName, aPrototype) {
        function Plugin() {}
        Plugin.prototype = $.extend({ fire: fire, init: $.noop }, aPrototype);
        $.fn[aName] = function (aOptions) {
            return this.each(function () {
                var p = new Plugin(), e = $(this);
                p.o = $.extend({}, aPrototype.defaults, e.data(), aOptions);
                if (p.o.extend) { $.extend(p, p.o.extend); }
                p.el = this;
                p.$el = e;
                e.data('ohj', p).addClass(aName);
                p.init();
            });
        };
    };

    // Builds the plugin named by data-ohj, once.
    $.fn.decoratePlugin = function () {
        return this.each(function () {
            var name = $(this).data('ohj');
            if (typeof name === 'string' && $.fn[name]) { $(this)[name](); }
        });
    };

    // vresize: the window changed size (or 'resize' was triggered); "vresize.<id>" asks one
    // control to measure itself again.
    var timer = null;
    function vresize() {
        clearTimeout(timer);
        timer = setTimeout(function () { $(window).trigger('vresize'); }, 50);
    }
    $.ohj.vresize = vresize;
    window.addEventListener('resize', vresize);
    $.event.special.resize = { _default: function () { vresize(); } };

    // overflow(e, overflowed): sent when the content of the element no longer fits it (or fits
    // again), and always on "vresize.<id>".
    $.event.special.overflow = {
        setup: function () {
            var el = this;
            $(window).on('vresize.' + el.id + '.ohjoverflow', function (e) {
                var over = el.scrollWidth > el.clientWidth || el.scrollHeight > el.clientHeight;
                if (e.namespace || over !== $.data(el, 'ohjoverflow')) {
                    $.data(el, 'ohjoverflow', over);
                    $(el).triggerHandler('overflow', [over]);
                }
            });
        },
        teardown: function () { $(window).off('vresize.' + this.id + '.ohjoverflow'); }
    };

    // ohjremove: its handler runs when the element is removed (remove() drops every handler), so
    // a plugin lets go of what it bound outside the element, which would keep the element alive.
    $.event.special.ohjremove = { remove: function (aHandle) { aHandle.handler.call(this); } };

    // vmousedownmove: the pointer moves while pressed on the element.
    $.event.special.vmousedownmove = {
        setup: function () {
            $(this).on('vmousedown.ohjdownmove', function () {
                var el = this;
                $(document).on('vmousemove.ohjdownmove', function () { $(el).triggerHandler('vmousedownmove'); })
                    .one('vmouseup.ohjdownmove', function () { $(document).off('.ohjdownmove'); });
            });
        },
        teardown: function () { $(this).off('.ohjdownmove'); }
    };
}(jQuery, window));
