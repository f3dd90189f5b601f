// the web panel's page: asks the panel's API (/api/{controller}/{method}/{args}) and shows its answers
var lastIndex = -1;

async function api(path, body) {
  var response = await fetch("/api/" + path, body === undefined ? {} : { method: "POST", body: body });
  return response.json();
}

async function show(path, body) {
  document.getElementById("answer").textContent = JSON.stringify(await api(path, body), null, 1);
  refresh();
}

function button(text, onclick) {
  var b = document.createElement("button");
  b.textContent = text;
  b.onclick = onclick;
  return b;
}

async function refresh() {
  document.getElementById("status").textContent = (await api("world/getStatus")).result;
  document.getElementById("world").textContent = (await api("world/getOverworldName")).result;

  var table = document.getElementById("players");
  table.textContent = "";
  for (var player of (await api("players/List")).result) {
    var row = table.insertRow();
    for (var text of [player.avatarName, player.steamID, "world " + player.worldID, "session " + player.sessionID])
      row.insertCell().textContent = text;
    let session = player.sessionID;
    var cell = row.insertCell();
    cell.appendChild(button("Info", () => show("players/Info/" + session)));
    cell.appendChild(button("Kick", () => show("players/Kick/" + session)));
    cell.appendChild(button("ToggleAdmin", () => show("players/ToggleAdmin/" + session)));
    cell.appendChild(button("GiveItem", () => show("players/GiveItem/" + session, "items=" + encodeURIComponent(document.getElementById("items").value))));
  }

  document.getElementById("chat").textContent = (await api("log/chat")).result.join("\n");

  var events = (await api("log/debug/" + lastIndex)).result;
  for (var i = events.length - 1; i >= 0; i--) {
    document.getElementById("debug").textContent += events[i].condition + "\n";
    lastIndex = events[i].index;
  }
}

function setPassword() {
  show("world/setPassword", "new=" + document.getElementById("password").value);
}

window.onload = () => { refresh(); setInterval(refresh, 5000); };
