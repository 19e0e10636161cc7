<?php //stand-in for the game's lobby server: connection and answer format
error_reporting(0);
set_exception_handler(function(){echo 0;}); //any failure answers 0
$db=new mysqli('localhost','lobby','lobby','lobby');
//each value then <:>, each row then <|>; 0 when no row
function answer($r){$s='';while($w=$r->fetch_row()){foreach($w as $v)$s.="$v<:>";$s.='<|>';}echo $s?:0;}
