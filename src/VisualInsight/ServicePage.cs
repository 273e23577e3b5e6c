/*
 * Answers each load of this page by handing it to a new UserService.
 */
using System;
using System.Web.UI;

namespace VisualInsight
{
	public class ServicePage : Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			new UserService().Process(this);
		}
	}
}
