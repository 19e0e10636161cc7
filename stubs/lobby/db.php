<?php //stand-in for the game's lobby server: connection and answer format
error_reporting(0);
set_exception_handler(function(){echo 0;}); //any failure answers 0
$db=new mysqli('localhost','lobby','lobby','lobby');
//each value then <:>, each row then <|>; 0 when no row
function answer($result){$text='';while($row=$result->fetch_row()){foreach($row as $value)$text.="$value<:>";$text.='<|>';}echo $text?:0;}
