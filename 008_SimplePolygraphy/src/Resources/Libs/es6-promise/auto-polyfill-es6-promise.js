// Promise is native in current browsers; the polyfill library is not shipped.
