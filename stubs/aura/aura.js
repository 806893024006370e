#!/usr/bin/env node
// Stand-in for the Aura AI CLI, which can't be had here: it answers --version from package.json.
if (process.argv.includes("--version")) {
  console.log(require("./package.json").version);
}
