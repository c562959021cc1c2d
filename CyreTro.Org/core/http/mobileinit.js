/* Loaded between jquery.js and jquery.mobile.js: only jQuery Mobile's virtual mouse and swipe
   events are used, so it must not enhance the page nor take over links and navigation. */
jQuery(document).on('mobileinit', function () {
    'use strict';
    jQuery.extend(jQuery.mobile, {
        autoInitializePage: false,
        hideUrlBar: false,
        ajaxEnabled: false,
        linkBindingEnabled: false,
        hashListeningEnabled: false,
        pushStateEnabled: false
    });
});
