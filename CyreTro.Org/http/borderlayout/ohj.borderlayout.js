/* ohjborderlayout: top, left, middle, right and bottom regions (children with the classes
   ohjborderlayout-top/-left/-middle/-right/-bottom). data: topheight, leftwidth, rightwidth,
   bottomheight (css sizes), bottomdrawerstate (bottom shown), speed (ms).
   toggleBottom(state or null, animation), resizeTop/Left/Right/Bottom(size, animation). */
(function ($) {
    'use strict';
    function size(aValue) { return aValue === undefined || aValue === null || aValue === '' ? '0px' : String(aValue); }

    $.ohj.plugin('ohjborderlayout', {
        defaults: { topheight: '0px', leftwidth: '0px', rightwidth: '0px', bottomheight: '0px', bottomdrawerstate: true, speed: 200 },
        init: function () {
            var o = this.o;
            this.top = size(o.topheight);
            this.left = size(o.leftwidth);
            this.right = size(o.rightwidth);
            this.bottom = size(o.bottomheight);
            this.open = o.bottomdrawerstate !== false;
            this.layout();
        },
        region: function (aName) { return this.$el.children('.ohjborderlayout-' + aName); },
        layout: function (aAnimation) {
            var bottom = this.open ? this.bottom : '0px', speed = aAnimation ? this.o.speed : 0, children = this.$el.children();
            children.css('transition', speed ? 'all ' + speed + 'ms' : '');
            this.region('top').css({ top: 0, left: 0, right: 0, height: this.top });
            this.region('bottom').css({ bottom: 0, left: 0, right: 0, height: this.bottom }).toggleClass('ohjborderlayout-closed', !this.open);
            this.region('left').css({ top: this.top, bottom: bottom, left: 0, width: this.left });
            this.region('right').css({ top: this.top, bottom: bottom, right: 0, width: this.right });
            this.region('middle').css({ top: this.top, bottom: bottom, left: this.left, right: this.right });
            setTimeout(function () { children.css('transition', ''); $.ohj.vresize(); }, speed);
        },
        toggleBottom: function (aState, aAnimation) {
            this.open = aState === null || aState === undefined ? !this.open : !!aState;
            this.layout(aAnimation);
        },
        resizeTop: function (aSize, aAnimation) { this.top = size(aSize); this.layout(aAnimation); },
        resizeLeft: function (aSize, aAnimation) { this.left = size(aSize); this.layout(aAnimation); },
        resizeRight: function (aSize, aAnimation) { this.right = size(aSize); this.layout(aAnimation); },
        resizeBottom: function (aSize, aAnimation) { this.bottom = size(aSize); this.layout(aAnimation); }
    });
}(jQuery));
