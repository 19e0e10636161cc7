<?php //stand-in for the game's lobby server: runs the insert or delete in sql, 1 if it ran
require __DIR__.'/db.php';
echo $db->query($_POST['sql'])?1:0;
