// Stand-ins of the page scripts the modules call (the CMS's site would bring its own):
// lightbox(selector) from DevGallery shows the image of a clicked link over the page.
// The cookie functions and the after-render hook come with the stand-in framework
// (_content/Elvavex/elvavex.js), the intersection observer's script with its stand-in package.
window.lightbox = function (selector) {
    document.querySelectorAll(selector).forEach(function (link) {
        if (link.dataset.lightboxBound) return;
        link.dataset.lightboxBound = 'true';
        link.addEventListener('click', function (event) {
            event.preventDefault();
            var box = document.createElement('div');
            box.className = 'lightbox';
            box.innerHTML = '<img alt="" />';
            box.firstChild.src = link.getAttribute('href');
            box.addEventListener('click', function () { box.remove(); });
            document.body.appendChild(box);
        });
    });
    return null;
};
