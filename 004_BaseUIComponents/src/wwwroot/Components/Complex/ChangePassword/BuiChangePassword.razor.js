export { initialize } from '../SignIn/BuiSignIn.razor.js';
