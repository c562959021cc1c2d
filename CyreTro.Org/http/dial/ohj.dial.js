/* ohjdial: a round dial turned by dragging its handle around the centre. incrementAngle(deg),
   decrementAngle(deg). Events handlestart, handleend, clockwiserotate(e, degrees) and
   anticlockwiserotate(e, degrees) while turning; a plain click is the vclick of the element. */
(function ($) {
    'use strict';
    $.ohj.plugin('ohjdial', {
        init: function () {
            var self = this;
            this.angle = 0;
            this.$el.empty().append('<div class="ohjdial-face"><div class="ohjdial-handle"></div></div>');
            this.$el.on('vmousedown', '.ohjdial-handle', function (e) {
                var last = self.pointer(e), turned = 0;
                self.fire('handlestart');
                $(document).on('vmousemove.ohjdial', function (m) {
                    var now = self.pointer(m), diff = now - last;
                    if (diff > 180) { diff -= 360; } else if (diff < -180) { diff += 360; }
                    last = now;
                    self.turn(diff);
                    turned += diff;
                    if (Math.abs(turned) >= 5) {
                        self.fire(turned > 0 ? 'clockwiserotate' : 'anticlockwiserotate', [Math.abs(turned)]);
                        turned = 0;
                    }
                    return $.fn.stopEvent(m);
                }).one('vmouseup', function () {
                    $(document).off('vmousemove.ohjdial');
                    self.fire('handleend');
                });
                return $.fn.stopEvent(e);
            });
            this.turn(0);
        },
        // Angle of the pointer around the centre, clockwise from the top, in degrees.
        pointer: function (aEvent) {
            var o = this.$el.offset(), x = aEvent.pageX - o.left - this.$el.width() / 2, y = aEvent.pageY - o.top - this.$el.height() / 2;
            return Math.atan2(x, -y) * 180 / Math.PI;
        },
        turn: function (aBy) {
            this.angle = (this.angle + aBy) % 360;
            this.$el.find('.ohjdial-face').css('transform', 'rotate(' + this.angle + 'deg)');
        },
        incrementAngle: function (aBy) { this.turn(+aBy); },
        decrementAngle: function (aBy) { this.turn(-aBy); }
    });
}(jQuery));
