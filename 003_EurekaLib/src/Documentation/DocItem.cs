/*
 * Pairs one documentation comment with the code following it, as two settable strings first set by
 * the constructor.
 */
namespace Eureka.Lib.Documentation
{
	public class DocItem
	{
		private string code;
		private string documentation;

		public DocItem(string documentation, string code)
		{
			this.documentation = documentation;
			this.code = code;
		}

		public string Documentation
		{
			get { return documentation; }
			set { documentation = value; }
		}

		public string Code
		{
			get { return code; }
			set { code = value; }
		}
	}
}
