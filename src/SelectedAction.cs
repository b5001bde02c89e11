/*
 * Four action values; Undefined is 0, so it is the default value.
 */
namespace WT2EC
{
    enum SelectedAction
    {
        Undefined,
        ImportTool,
        DeleteDatabase,
        DisableDeleteDatabase
    }
}
