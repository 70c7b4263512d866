// Stand-in for the Elvavex CMS framework: the browser side of cookies and of the module render hook.
window.elvavex = window.elvavex || {};

window.elvavex.getCookies = function () {
    const cookies = {};
    for (const part of document.cookie.split(';')) {
        const index = part.indexOf('=');
        if (index < 0) continue;
        const name = decodeURIComponent(part.substring(0, index).trim());
        cookies[name] = decodeURIComponent(part.substring(index + 1).trim());
    }
    return cookies;
};

window.elvavex.setCookie = function (name, value, maxAgeSeconds, path, domain, secure, sameSite) {
    let cookie = encodeURIComponent(name) + '=' + encodeURIComponent(value) + '; path=' + (path || '/');
    if (maxAgeSeconds !== null && maxAgeSeconds !== undefined) cookie += '; max-age=' + maxAgeSeconds;
    if (domain) cookie += '; domain=' + domain;
    if (secure) cookie += '; secure';
    if (sameSite && sameSite !== 'Unspecified') cookie += '; samesite=' + (sameSite === 'None' ? 'none' : sameSite.toLowerCase());
    document.cookie = cookie;
};

window.elvavex.deleteCookie = function (name, path) {
    document.cookie = encodeURIComponent(name) + '=; path=' + (path || '/') + '; max-age=0';
};

// Raised after a module has rendered; the page's scripts listen to "elvavex:componentrendered".
window.elvavex.afterComponentRender = function (componentName, moduleKey) {
    document.dispatchEvent(new CustomEvent('elvavex:componentrendered', { detail: { componentName: componentName, moduleKey: moduleKey } }));
};
