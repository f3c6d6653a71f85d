// bralafen: added by SamlLoginView to every page of the SAML sign-in. The functions below are
// called through ExecuteScriptAsync and report back through the host object samlJsObject.

var caldarelVersion = "";

function samlJsObject() {
    return chrome.webview.hostObjects.samlJsObject;
}

// POST baseUrl + "api/" + action, as APIClient does; resolves with the answer's result.
function callCaldarelApi(baseUrl, action, arrayId, fields) {
    var body = new URLSearchParams();
    body.append("_client", "dta");
    body.append("_version", caldarelVersion);
    for (var name in fields) {
        body.append(name, fields[name]);
    }
    var url = baseUrl + "api/" + action + (arrayId ? "?arrayid=" + encodeURIComponent(arrayId) : "");
    return fetch(url, { method: "POST", body: body, credentials: "include" })
        .then(function (response) { return response.json(); })
        .then(function (answer) {
            if (answer.result === undefined || answer.result === null) {
                throw new Error(action + ": " + JSON.stringify(answer.error));
            }
            return answer.result;
        });
}

function logout(baseUrl, arrayId, jsessionId, corpId) {
    callCaldarelApi(baseUrl, "logout", arrayId, { jsessionid: jsessionId, corpId: corpId })
        .then(function (result) { samlJsObject().LogoutSucceed(result.idpUrl || ""); })
        .catch(function (error) {
            console.error(error);
            samlJsObject().LogoutFailed();
        });
}

function getLoginUserId(baseUrl, arrayId, jsessionId, version) {
    caldarelVersion = version;
    callCaldarelApi(baseUrl, "getLoginUserInfo", arrayId, { jsessionid: jsessionId })
        .then(function (result) { samlJsObject().GetLoginUserIdSucceed(result.userId); })
        .catch(function (error) { console.error(error); });
}

// The text of the page's error message, or null when it shows none.
function getCaldarelErrorMessage() {
    var element = document.querySelector(".error-message, #error-message");
    var text = element ? element.textContent.trim() : "";
    return text === "" ? null : text;
}
