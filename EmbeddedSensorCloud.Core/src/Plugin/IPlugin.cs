using EmbeddedSensorCloud.HTTP;

namespace EmbeddedSensorCloud.Plugin
{
	/// <summary>
	/// A plug-in that the server loads at run time and asks to answer requests.
	/// </summary>
	public interface IPlugin
	{
		void Initialize();

		bool IsResponseable(Request request);

		Response Respond(Request request);
	}
}
