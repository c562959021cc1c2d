/* ohjbreadcrumb: a path of crumbs. Options showdropdown, overflowdown, overflowleft,
   overflowright (html), separator. go([{value,name}...]) shows a path; a click on crumb i fires
   navigate(e, crumbs up to i, i). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjbreadcrumb', {
        defaults: { showdropdown: false, overflowdown: '', overflowleft: '', overflowright: '', separator: '/' },
        init: function () {
            var self = this, o = this.o;
            this.crumbs = [];
            this.$el.empty().append(
                $('<span class="ohjbreadcrumb-left"></span>').html(o.overflowleft),
                '<div class="ohjbreadcrumb-crumbs"></div>',
                $('<span class="ohjbreadcrumb-right"></span>').html(o.overflowright),
                $('<span class="ohjbreadcrumb-down"></span>').html(o.overflowdown),
                '<ul class="ohjbreadcrumb-list"></ul>');
            this.strip = this.$el.children('.ohjbreadcrumb-crumbs');
            this.list = this.$el.children('.ohjbreadcrumb-list').hide();
            this.$el.on('vclick', '[data-crumb]', function (e) {
                var i = +$(this).attr('data-crumb');
                self.list.hide();
                self.fire('navigate', [self.crumbs.slice(0, i + 1), i]);
                return $.fn.stopEvent(e);
            });
            this.$el.on('vclick', '.ohjbreadcrumb-left', function () { self.scroll(-100); });
            this.$el.on('vclick', '.ohjbreadcrumb-right', function () { self.scroll(100); });
            this.$el.on('vclick', '.ohjbreadcrumb-down', function () { self.list.toggle(); });
            this.strip.on('scroll', function () { self.update(); });
            $(window).on('vresize', function () { self.update(); });
            this.update();
        },
        go: function (aCrumbs) {
            var self = this;
            this.crumbs = aCrumbs || [];
            this.strip.empty();
            this.list.empty().hide();
            $.each(this.crumbs, function (i, aCrumb) {
                if (i > 0) { self.strip.append($('<span class="ohjbreadcrumb-separator"></span>').text(self.o.separator)); }
                self.strip.append($('<span class="ohjbreadcrumb-crumb"></span>').attr('data-crumb', i).text(aCrumb.name));
                self.list.append($('<li></li>').attr('data-crumb', i).text(aCrumb.name));
            });
            this.strip.scrollLeft(this.strip[0].scrollWidth);
            this.update();
        },
        scroll: function (aBy) {
            this.strip.scrollLeft(this.strip.scrollLeft() + aBy);
            this.update();
        },
        update: function () {
            var s = this.strip[0], over = s.scrollWidth > s.clientWidth;
            this.$el.children('.ohjbreadcrumb-left').toggle(over && s.scrollLeft > 0);
            this.$el.children('.ohjbreadcrumb-right').toggle(over && s.scrollLeft + s.clientWidth < s.scrollWidth);
            this.$el.children('.ohjbreadcrumb-down').toggle(over && this.o.showdropdown === true);
        }
    });
}(jQuery));
