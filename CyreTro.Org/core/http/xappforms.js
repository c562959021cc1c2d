/* Core module client runtime: creates the tab, polls and evaluates the server's statements in
   order, sends events back (xappforms.tx) and destroys the tab on unload; visual$* and the core
   calls on$error/off$error/on$load/off$load. */
(function ($, window, document) {
    'use strict';

    var path = window.location.pathname,
        base = path.substring(0, path.indexOf('/res/')),
        app = path.substring(path.indexOf('/res/') + 5).split('/')[0],
        tab = null, last = -1, queue = [], sending = false, closed = false, visuals = {};

    function url(aKind) { return base + '/' + aKind + '/' + tab; }

    function log(aError, aText) { if (window.console) { window.console.error(aError, aText); } }

    // Statements come as "stmt;\r\n" each and are compiled together as one function, each in a
    // try of its own, so one failing statement does not stop the others. Should that not compile,
    // nothing has run yet and each is evaluated on its own.
    function run(aText) {
        var s = $.grep(String(aText).split(';\r\n'), $.trim), f, i;
        try {
            f = new Function('s', 'log', $.map(s, function (aStatement, aIndex) {
                return 'try {\n' + aStatement + '\n;} catch (e) { log(e, s[' + aIndex + ']); }';
            }).join('\n'));
        } catch (e) {
            for (i = 0; i < s.length; i++) {
                try { (0, eval)(s[i]); } catch (e2) { log(e2, s[i]); }
            }
            return;
        }
        f(s, log);
    }

    // The tab has gone on the server (404): start again with a new tab.
    function gone() {
        if (!closed) {
            closed = true;
            setTimeout(function () { window.location.reload(); }, 2000);
        }
    }

    function poll() {
        if (closed) { return; }
        $.ajax({ url: url('poll'), dataType: 'json', cache: false })
            .done(function (aReply) {
                if (aReply && aReply.c > last) {
                    last = aReply.c;
                    run(aReply.d);
                }
                poll();
            })
            .fail(function (aXhr) {
                if (aXhr.status === 404) { gone(); } else { setTimeout(poll, 1000); }
            });
    }

    // One request at a time, so the server receives the events in the order they happened.
    function send() {
        if (sending || closed || tab === null || !queue.length) { return; }
        sending = true;
        $.ajax({ url: url('send'), type: 'POST', data: queue.shift(), contentType: 'text/plain', processData: false })
            .always(function (aXhr) {
                sending = false;
                if (aXhr && aXhr.status === 404) { gone(); } else { send(); }
            });
    }

    function el(aId) { return $(document.getElementById(String(aId))); }

    // Visible sends fadeOut(0) for each control it hides, many as a list's rows are first made:
    // with no time to fade, the element is hidden at once (keeping the display show() restores),
    // not through jQuery's animation, which reads its computed style.
    $.fn.fadeOut = (function (aFadeOut) {
        return function (aSpeed) {
            return aSpeed !== 0 || arguments.length > 1 ? aFadeOut.apply(this, arguments) : this.each(function () {
                if (this.style && this.style.display !== 'none') {
                    $._data(this, 'olddisplay', this.style.display);
                    this.style.display = 'none';
                }
            });
        };
    }($.fn.fadeOut));

    window.xappforms = {
        // props: null or [[name, value], ...]; values go as strings (null stays null).
        tx: function (aId, aEvent, aProperties) {
            var props = $.map(aProperties || [], function (aPair) {
                return [[String(aPair[0]), aPair[1] === undefined || aPair[1] === null ? null : String(aPair[1])]];
            });
            queue.push(JSON.stringify({ id: String(aId), event: aEvent, props: props }));
            send();
        },
        // Puts an element back in the hidden pool where the elements of unplaced controls wait.
        park: function (aElement) {
            var pool = $('#xappforms-pool');
            if (!pool.length) { pool = $('<div id="xappforms-pool" style="display:none"></div>').appendTo(document.body); }
            pool.append(aElement);
        }
    };

    // Visuals: batches of statements, each newer than the last one run.
    window.visual$create = function (aId) { visuals[aId] = 0; };
    window.visual$eval = function (aId, aData) {
        if (visuals[aId] !== undefined && aData.seq > visuals[aId]) {
            visuals[aId] = aData.seq;
            run(aData.value);
        }
    };
    window.visual$destroy = function (aId) { delete visuals[aId]; };

    // Core calls: the element reports its image error and load events.
    window.on$error = function (aId) { el(aId).on('error.core', function () { xappforms.tx(aId, 'error', []); }); };
    window.off$error = function (aId) { el(aId).off('error.core'); };
    window.on$load = function (aId) { el(aId).on('load.core', function () { xappforms.tx(aId, 'load', []); }); };
    window.off$load = function (aId) { el(aId).off('load.core'); };

    window.addEventListener('pagehide', function () {
        if (tab !== null && !closed) {
            closed = true;
            if (window.navigator.sendBeacon) {
                window.navigator.sendBeacon(url('destroy'), '');
            } else {
                $.ajax({ url: url('destroy'), type: 'POST', async: false });
            }
        }
    });

    $(function () {
        $.ajax({ url: base + '/create/' + app + window.location.search, dataType: 'json', cache: false })
            .done(function (aReply) {
                tab = aReply.id;
                send();
                poll();
            });
    });
}(jQuery, window, document));
