/*
 * Callback signature that receives the list of read results from an asynchronous device read.
 */
using uDPI.DataTypes;



namespace DeviceSD1.BL
{
    internal delegate void    ReadResultCallback(DpiList<ReadResult> response);
}
