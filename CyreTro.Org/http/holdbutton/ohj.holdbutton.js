/* ohjholdbutton: fires change(e) when pressed, then after "delay" ms every "holddelay" ms while
   held. data: isdisabled (no change at all), delay, holddelay. stopHold(), disableHold() (one
   change per press), enableHold(). */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjholdbutton', {
        defaults: { isdisabled: false, delay: 500, holddelay: 200 },
        init: function () {
            var self = this;
            this.hold = true;
            this.$el.on('vmousedown', function () {
                if (self.o.isdisabled === true || self.$el.hasClass('disabled')) { return; }
                self.stopHold();
                self.fire('change');
                if (self.hold) {
                    self.timer = setTimeout(function repeat() {
                        self.fire('change');
                        self.timer = setTimeout(repeat, +self.o.holddelay);
                    }, +self.o.delay);
                }
                $(document).one('vmouseup', function () { self.stopHold(); });
            }).on('vmouseout', function () { self.stopHold(); });
        },
        stopHold: function () { clearTimeout(this.timer); this.timer = null; },
        disableHold: function () { this.hold = false; this.stopHold(); },
        enableHold: function () { this.hold = true; }
    });
}(jQuery));
