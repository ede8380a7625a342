// Puts the cursor in the first field of the sign-in (or sign-up, reset, ...) box, if it has one.
export function initialize() {
    document.querySelector('.login-box input:not([type=hidden]), .register-box input:not([type=hidden])')?.focus();
}
