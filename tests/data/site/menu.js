function go(page) { window.location = page + ".asp"; }
