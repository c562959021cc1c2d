/* Extensions that let the list plugins show server controls: setXappData(index, id) puts the
   element of control "id" into the list item for "index". */
(function ($, ohjui) {
    'use strict';

    function setXappData(aIndex, aId) {
        var item = this.item(aIndex);
        item.children().each(function () { xappforms.park(this); });
        item.append(document.getElementById(String(aId)));
    }

    ohjui.ohjxappdatalist = { setXappData: setXappData };
    ohjui.ohjxappvirtuallist = { setXappData: setXappData };
}(jQuery, window.ohjui));
