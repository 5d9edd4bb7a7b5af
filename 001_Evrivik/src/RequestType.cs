/// <summary>
/// Whether a request was sent or received.
/// </summary>
public enum RequestType
{
	Sent,
	Received
}
