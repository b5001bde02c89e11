/*
 * Holds three folder paths: interface app, exchange files and graphical elements.
 */
namespace WT2EC
{
    struct WinToolInfo
    {
        public string InterfaceAppFolder;
        public string ExchangeFileFolder;
        public string GraphicalElementsFolder;
    }
}
