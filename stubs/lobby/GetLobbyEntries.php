<?php //stand-in for the game's lobby server: SELECT sel FROM table WHERE condition
require __DIR__.'/db.php';
answer($db->query("SELECT $_POST[sel] FROM $_POST[table] WHERE $_POST[condition]"));
