// Stand-in for the Normero desktop client, which the installer closes and starts.
using System.Windows.Forms;

namespace NormeroDesktop
{
	static class Program
	{
		static void Main()
		{
			Application.Run(new Form());
		}
	}
}
