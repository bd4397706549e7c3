shutdown /r /t 0
