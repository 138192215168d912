// Stand-in for Facebook's JavaScript SDK, a sign-in service that can't be had here: FB.login asks for
// the email to sign in with, FB.api('/me') answers a profile derived from it (same email, same id).
var FB = (function () {
    var email = null;

    function hash(text) {
        var h = 7;
        for (var i = 0; i < text.length; i++)
            h = (h * 31 + text.charCodeAt(i)) % 1000000007;
        return String(h);
    }

    return {
        login: function (callback) {
            email = prompt('Facebook stand-in: email to sign in with');
            callback(email ? { authResponse: { accessToken: hash(email + new Date()) } } : {});
        },
        api: function (path, params, callback) {
            var parts = email.split('@');
            callback({ id: hash(email), email: email, first_name: parts[0], last_name: parts[1] });
        }
    };
})();
