// Le journal se nomme ULog partout, même sans using logger
global using ULog = logger.ULog;
