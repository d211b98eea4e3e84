using System.Runtime.CompilerServices;

// 034's debug server speaks this assembly's protocol (commands, channel).
[assembly: InternalsVisibleTo("Renravel.DebuggingServer")]
