// Tells .NET when the service worker has installed a new version of the app.
export async function initialize(dotNetRef) {
    const registration = await navigator.serviceWorker?.getRegistration();
    if (!registration) return;
    const notify = () => dotNetRef.invokeMethodAsync('UpdateAvailable');
    if (registration.waiting) notify();
    registration.addEventListener('updatefound', () => {
        const worker = registration.installing;
        worker?.addEventListener('statechange', () => {
            if (worker.state === 'installed' && navigator.serviceWorker.controller) notify();
        });
    });
}
