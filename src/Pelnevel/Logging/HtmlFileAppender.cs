/*
 * Writes the log as an HTML page. A new file gets a head with a toggle script and with styles
 * named after the log types. Each opening of the file starts a collapsible container div, and each
 * item becomes a list of positioned columns. On close the container and the page are ended. On
 * append, the old closing tags are found and written over, so a new session lands inside the body.
 */
using System;
using System.Text;
using System.IO;
using Pelnevel.Utilities;

namespace Pelnevel.Logging {
	public class HtmlFileAppender : FileAppender {
		public HtmlFileAppender(string fileName) : base(fileName) {
		}

		public HtmlFileAppender(string fileName, BreakBehaviour timelyBreak) : base(fileName, timelyBreak) {
		}

		protected override void OnFileOpen(string filePath, bool append) {
			if (append == false) {
				sw = File.CreateText(filePath);
				// The title holds the log name and open time. The styles show only the last
				// container's content by default; the others expand on click through toggle.
				sw.WriteLine(@"
<?xml version=""1.0"" encoding=""UTF-8""?>

<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"">

<head>
	<title>" + string.Format("{0} {1}", fileName, DateTime.Now.ToString("dd/MM/yy hh:mm")) + @"</title>

	<script language='JavaScript'>
		function getStyle(ele,styleProp)
		{
			if (ele.currentStyle)
				var y = ele.currentStyle[styleProp];
			else if (window.getComputedStyle)
				var y = document.defaultView.getComputedStyle(ele,null).getPropertyValue(styleProp);
			return y;
		}

		function toggle(container, targetId) {
			
			var children = container.childNodes;
			for(var i = 0; i < children.length; i++)
			{
				var ele = container.childNodes[i];
				if(ele.id == targetId)
				{
					if(getStyle(ele, ""display"") == ""block"")
						ele.style.display = ""none"";
					else
						ele.style.display = ""block"";
					break;
				}
			}
		}
	</script>
	<style>
		body 
		{ 
			background: #000000; 
			font-family: Helvetica; 
			color: white;	
		}

		ul 
		{ 
			margin: 0; 
			padding: 0; 
		}

		h4 
		{ 
			font-family: Courier; 
			margin: 0; 
		}

		div#container 
		{
			margin:10px 0px;
			padding:10px 10px;
			text-align:left;
			border:1px solid #777;
			background-color:#222;
		}

		div#container #content
        {
        	display: none;
        }
       
        div#container:last-child #content
        {
        	display: block;
        }


		ul#row {
			display: block;
			padding: 0;
			margin: 0;
			width: 100%;
			list-style-type: none;
		}

		ul#row li {
			line-height: 1em;
		}
		
		li#col0 { margin-left: 0; margin-top: 0em; }
		li#col1 { margin-left: 0; margin-top: -1em; }
		li#col2 { margin-left: 9em; margin-top: -1em; }
		li#col3 { margin-left: 20em; margin-top: -1em; }
		li#col4 { margin-left: 23em; margin-top: -1em; }
		li#col5 { margin-left: 30em; margin-top: -1em; }

		.meta	{ color: #7F7F7F; }
		.none	{ color: #FFFFFF; }

		.Unknown{ color: #FFFFFF; }
		.Debug 	{ color: #7F7F7F; }
		.Info 	{ color: #FFFFFF; }
		.Warn 	{ color: #FFFF00; }
		.Error 	{ color: #FF0000; }
		.Fatal 	{ color: #FF0000; }
		.Except	{ color: #660099; }		
	</style>
</head>

<body>");
			}else{
				string footer = @"</body></html>";
				// Opening for ReadWrite instead of appending lets the stream move back over the
				// old footer.
				FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite);
				// If the file is no longer than the footer, no seek happens and writing starts at
				// position 0.
				if (fs.CanSeek && fs.Length > footer.Length) {
					// check if the file already contains the footer, if true, position the stream 
					// there to override old footer
					fs.Seek(-footer.Length, SeekOrigin.End);
					// Compares the last 14 bytes, read as UTF-8, with the footer exactly. A
					// trailing newline makes the check fail, and writing then continues at the end
					// of the file.
					StreamReader reader = new StreamReader(fs, Encoding.UTF8);
					if (reader.ReadToEnd() == footer) {
						fs.Seek(-footer.Length, SeekOrigin.End);
					} else {
						fs.Seek(0, SeekOrigin.End);
					}
				}	
				sw = new StreamWriter(fs);
			}

			sw.WriteLine(@"
	<div id=""container"" onclick=""javascript:toggle(this, 'content')"">
		<header><h4>" + DateTime.Now.ToString("dd/MM/yy hh:mm") + @"</h4></header>
		<div id=""content"">");
		}

		/// <summary>
		/// Runs from Shutdown before the writer closes, and closes the container from OnFileOpen
		/// and then the page. Write is used instead of WriteLine, so the footer ends the file
		/// exactly and the append check can find it.
		/// </summary>
		protected override void OnFileClose() {
			if (sw != null) {
				sw.Write(@"
		</div>
	</div>
</body></html>");
			}

			base.OnFileClose();
		}

		protected override string GetFileExtension() {
			return ".html";
		}

		/// <summary>
		/// Column ids count up only over the enabled formats, so with Classname off the timestamp
		/// takes col1, while the CSS margins stay fixed per id. col0 is a blank spacer. The type
		/// name also serves as the CSS class that picks the colour.
		/// </summary>
		protected override string OnLogString(GLogItem item) {
			StringBuilder message = new StringBuilder(item.message);
			message.Replace("<", "&lt;");
			message.Replace(">", "&gt;");
			message.Replace("\"", "&quot;");
			string msg = message.ToString();

			// The escaped text has already been saved in msg, so the builder is cleared and reused
			// for the markup.
			message.Length = 0;
			message.AppendLine(@"			<ul id=""row"">
				<li id=""col0"">&nbsp;</li>");
			int idx = 1;
			if (logger.HasFormat(GLogFormat.Classname)) {
				message.Append(@"				<li id=""col").Append(idx++).Append (@""" class=""meta"">").Append(item.shortclassname).AppendLine(@"</li>");
			}
			if (logger.HasFormat(GLogFormat.TimeStamp)) {
				message.Append (@"				<li id=""col").Append(idx++).Append(@""" class=""meta"">").Append(item.timestamp).AppendLine(@"</li>");
			}
			if (logger.HasFormat(GLogFormat.Type)) {
				message.Append(@"				<li id=""col").Append(idx++).Append(@""" class=""").Append(item.logType).Append (@""">").Append(item.logType).AppendLine(@"</li>");
			}
			message.Append(@"				<li id=""col").Append(idx++).Append(@""" class=""").Append(item.logType).Append (@""">").Append(msg).AppendLine(@"</li>");
			message.AppendLine("			</ul>");

			return message.ToString();
		}
	}
}
