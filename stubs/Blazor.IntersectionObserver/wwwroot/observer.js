// Stand-in for the package BlazorIntersectionObserver: one IntersectionObserver per observed element.
const observers = new Map();
let nextId = 1;

export function observe(element, dotnetRef) {
    const id = nextId++;
    const observer = new IntersectionObserver(entries => {
        for (const entry of entries) dotnetRef.invokeMethodAsync('OnIntersectionChanged', entry.isIntersecting);
    });
    observer.observe(element);
    observers.set(id, observer);
    return id;
}

export function unobserve(id) {
    const observer = observers.get(id);
    if (observer) observer.disconnect();
    observers.delete(id);
}
