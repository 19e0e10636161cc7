<?php //stand-in for the game's lobby server: runs the select in sql
require __DIR__.'/db.php';
answer($db->query($_POST['sql']));
