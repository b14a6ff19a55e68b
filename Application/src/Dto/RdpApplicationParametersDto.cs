/*
 * Path and command-line parameters of an application launched over RDP.
 */
namespace Application.Dto
{
	public class RdpApplicationParametersDto
	{
		public string ApplicationPath { get; set; }
		public string ApplicationCmdParams { get; set; }
	}
}
