// Stand-in for the game's socket.io server: keeps the players and their pairings and relays their messages.
const http = require('http');
const { Server } = require('socket.io');

const port = Number(process.env.PORT || 3000);
const httpServer = http.createServer();
const io = new Server(httpServer);

// socket id -> { socket, name, uuid, opponent (socket id or null), lastPong, board }
const players = new Map();

const log = (line) => console.log(new Date().toISOString() + ' ' + line);
const str = (value) => (value === undefined || value === null ? '' : String(value));
const pick = (data, keys) => Object.fromEntries(keys.map((key) => [key, str(data[key])]));
const opponentOf = (player) => (player.opponent && players.get(player.opponent)) || null;

function broadcastPlayers() {
    const list = {};
    for (const p of players.values()) {
        if (p.name) list[p.name] = opponentOf(p) && opponentOf(p).name ? opponentOf(p).name : 'None';
    }
    log('-> everyone connectedplayers ' + JSON.stringify(list));
    io.emit('connectedplayers', list);
}

// Sends an event to a player and to its opponent, if it has one.
function toPair(player, event, payload) {
    const opponent = opponentOf(player);
    log('-> ' + player.name + (opponent ? ' and ' + opponent.name : '') + ' ' + event + ' ' + JSON.stringify(payload));
    player.socket.emit(event, payload);
    if (opponent) opponent.socket.emit(event, payload);
}

// Removes a player (once); its opponent is told of the forfeit and is free again.
function removePlayer(socket, why) {
    const player = players.get(socket.id);
    if (!player) return;
    players.delete(socket.id);
    log(why + ': removed ' + (player.name || socket.id));
    const opponent = opponentOf(player);
    if (opponent) {
        opponent.opponent = null;
        opponent.board = null;
        const payload = { uuid: str(player.uuid), name: str(player.name) };
        log('-> ' + opponent.name + ' forfeit ' + JSON.stringify(payload));
        opponent.socket.emit('forfeit', payload);
    }
    broadcastPlayers();
}

io.on('connection', (socket) => {
    log('connect ' + socket.id);
    const newPlayer = () => ({ socket, name: null, uuid: null, opponent: null, lastPong: Date.now(), board: null });
    players.set(socket.id, newPlayer());

    // Registers a handler that logs the message and gets the sender's record (null once it unregistered).
    const on = (event, handler) => socket.on(event, (data, ack) => {
        if (typeof data === 'function') [data, ack] = [{}, data];
        data = data && typeof data === 'object' ? data : {};
        log('<- ' + socket.id + ' ' + event + ' ' + JSON.stringify(data));
        const player = players.get(socket.id) || null;
        if (player && data.uuid) player.uuid = str(data.uuid);
        handler(data, player, ack);
    });

    on('updateusername', (data, player) => {
        if (!player) players.set(socket.id, (player = newPlayer()));
        player.uuid = str(data.uuid);
        player.name = str(data.updateto);
        broadcastPlayers();
    });

    on('bringintogame', (data, player) => {
        if (!player) return;
        const invitee = [...players.values()].find((p) => p.name === str(data.invitee) && p !== player);
        if (!invitee || invitee.opponent) return log('invitee ' + str(data.invitee) + ' is not there or not free');
        player.opponent = invitee.socket.id;
        invitee.opponent = socket.id;
        const payload = pick(data, ['inviter', 'invitee', 'inviterid', 'inviteeid', 'uuid', 'name']);
        log('-> ' + invitee.name + ' broughtintogame ' + JSON.stringify(payload));
        invitee.socket.emit('broughtintogame', payload);
        broadcastPlayers();
    });

    on('requestdiceroll', (data, player) => {
        if (!player) return;
        const count = Math.max(0, parseInt(data.numberofdice, 10) || 0);
        const dice = Array.from({ length: count }, () => (Math.random() < 0.5 ? 0 : 1));
        toPair(player, 'dicerolled', { dice: dice.join(','), uuid: str(data.uuid), name: str(data.name) });
    });

    on('registerpotentialmove', (data, player) => {
        if (player) toPair(player, 'moverequested', pick(data, ['wasbumped', 'player', 'stone', 'uuid', 'name']));
    });

    on('syncgamestate', (data, player) => {
        if (!player) return;
        player.board = pick(data, ['0', '1']);
        if (opponentOf(player)) opponentOf(player).board = player.board;
    });

    on('playerpong', (data, player) => {
        if (player) player.lastPong = Date.now();
    });

    on('unregister', (data, player, ack) => {
        removePlayer(socket, 'unregister');
        if (typeof ack === 'function') ack({ result: 'ok' });
    });

    socket.on('disconnect', (reason) => {
        log('disconnect ' + socket.id + ' (' + reason + ')');
        removePlayer(socket, 'disconnect');
    });
});

setInterval(() => {
    log('-> everyone playerping');
    io.emit('playerping');
}, 5000);

httpServer.listen(port, '127.0.0.1', () => log('listening on 127.0.0.1:' + port));
