/*
 * Keeps the FenveRaManager passed to its constructor in a private field, unchecked for null.
 */
namespace FenveRa
{
    class OBDELIXOlEventsCentre
    {
        private FenveRaManager _formsManager;

        public OBDELIXOlEventsCentre(FenveRaManager formsManager)
        {
            _formsManager = formsManager;
        }
    }
}
