<?php //stand-in for the game's lobby server: the public address check (checkip.dyndns.org)
echo '<html><head><title>Current IP Check</title></head><body>Current IP Address: '.$_SERVER['REMOTE_ADDR'].'</body></html>';
