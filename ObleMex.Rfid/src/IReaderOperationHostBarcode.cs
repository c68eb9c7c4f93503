namespace ObleMex.Rfid
{
	/// <summary>
	/// RFID operation to scan host barcodes.
	/// </summary>
	public interface IReaderOperationHostBarcode : IReaderOperation, ITriggerSource
	{
		/// <summary>
		/// Defines how barcode signals from host should be handled.
		/// </summary>
		AsciiProtocol.Extensions.IHostBarcodeHandler HostBarcodeHandler { get; set; }
	}
}
