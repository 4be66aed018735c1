<?php
// Stand-in for the game's lobby web service (SetLobbyEntries.php, GetLobbyEntries.php and LobbySQLinjection.php
// on lobbyhost.example, over an SQL database) and for the public-IP page (checkip.dyndns.org), both reached
// through the http_proxy setting. Start: php -S 127.0.0.1:8088 stubs/lobbyhost/index.php
// Its SQLite database is the file that LOBBY_DB names, else lobbyhost.sqlite in the system's temporary folder.
$db = new PDO('sqlite:' . (getenv('LOBBY_DB') ?: sys_get_temp_dir() . '/lobbyhost.sqlite'));
$db->exec('CREATE TABLE IF NOT EXISTS Lobbies (lobbyname TEXT, ip TEXT, lan TEXT, port INTEGER);
           CREATE TABLE IF NOT EXISTS Players (lobbyname TEXT, ip TEXT, lan TEXT, port INTEGER)');

// Each row's values, each followed by <:>, each row followed by <|>; 0 when there is no row.
function rows($db, $sql) {
  $out = '';
  foreach ($db->query($sql, PDO::FETCH_NUM) as $row) {
    $out .= implode('', array_map(fn($value) => $value . '<:>', $row)) . '<|>';
  }
  echo $out === '' ? '0' : $out;
}

$page = $_SERVER['HTTP_HOST'] . parse_url($_SERVER['REQUEST_URI'], PHP_URL_PATH);
switch ($page) {
  case 'checkip.dyndns.org/':
    echo "<html><head><title>Current IP Check</title></head><body>Current IP Address: {$_SERVER['REMOTE_ADDR']}</body></html>";
    break;
  case 'lobbyhost.example/SetLobbyEntries.php':
    try {
      $db->exec($_POST['sql']);
      echo 1;
    } catch (PDOException $e) {
      echo 0;
    }
    break;
  case 'lobbyhost.example/GetLobbyEntries.php':
    rows($db, "SELECT {$_POST['sel']} FROM {$_POST['table']} WHERE {$_POST['condition']}");
    break;
  case 'lobbyhost.example/LobbySQLinjection.php':
    rows($db, $_POST['sql']);
    break;
  default:
    http_response_code(404);
}
