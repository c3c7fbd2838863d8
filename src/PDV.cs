/*
 * Declares an empty PDV class holding an empty private nested class.
 */
namespace eFiscalTray
{
    class PDV
    {
        public PDV()
        {
        }

        private class PDVDataTable
        {
            public PDVDataTable()
            {
                
            }
        }
    }
}
