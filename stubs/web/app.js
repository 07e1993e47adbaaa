// Stand-in for the platform's web app: shows the loading container while a page loads, then the
// sign-in form, or the shell once a user has signed in (kept for the browser tab).
function show(loading) {
    var user = sessionStorage.getItem("torvonix-user");
    $(".torvonix-loading-container").toggle(loading);
    $(".login-form").prop("hidden", loading || !!user);
    $("torvonix-core-shell-shell").prop("hidden", loading || !user);
    $(".user-name").text(user || "");
}

function load() {
    show(true);
    setTimeout(function () { show(false); }, 1000);
}

$(function () {
    load();
    $(".login-form").on("submit", function (event) {
        event.preventDefault();
        var userName = $("[name=username]").val(), password = $("[name=password]").val();
        if (!userName || !password) {
            $(".login-message").text("Enter your user name and password.");
            return;
        }

        sessionStorage.setItem("torvonix-user", userName);
        load();
    });
});
