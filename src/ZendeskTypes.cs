/*
 * Parses help-center JSON into article, ticket, comment and user objects. Each parser reads one
 * top-level array with MiniJSON and fills in defaults for missing keys: 0, an empty string or
 * DateTime.MinValue. Null or whitespace input returns an empty collection. A ticket's users and
 * comments are parsed from one payload by ParseComments. GetAllCommentsString then matches each
 * comment's author to Users by the string form of the numeric ID, which is the key ParseZDUsers
 * uses. AddTempComment appends a local comment with -1 IDs, and the formatter labels it with the
 * player's registered email.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class ZDArticle
{
	public double ID { get; set; }
	public double AuthorID { get; set; }
	public string Name { get; set; }
	public string Title { get; set; }
	public string Body { get; set; }
	public string HtmlUrl { get; set; }
	public DateTime CreatedAt { get; set; }
	public DateTime UpdatedAt { get; set; }

	public static List<ZDArticle> ParseZDArticle(string json)
	{
		var result = new List<ZDArticle>();
		// Whitespace-only input skips deserialization and returns an empty list.
		if (json != null && json.Trim() != string.Empty)
		{
			var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			
			if (dict.ContainsKey("articles"))
			{
				var foundArticles = dict["articles"] as List<object>;
				foreach (var article in foundArticles)
				{
					var newArticle = new ZDArticle();

					var props = article as Dictionary<string, object>;

					newArticle.ID = props.ContainsKey("id") ? Convert.ToDouble(props["id"]) : 0;
					newArticle.AuthorID = props.ContainsKey("author_id") ? Convert.ToDouble(props["author_id"]) : 0;
					// If the value is present but not a string, "as string" leaves the field null
					// rather than empty.
					newArticle.Name = props.ContainsKey("name") ? props["name"] as string : string.Empty;
					newArticle.Title = props.ContainsKey("title") ? props["title"] as string : string.Empty;
					newArticle.Body = props.ContainsKey("body") ? props["body"] as string : string.Empty;
					newArticle.HtmlUrl = props.ContainsKey("html_url") ? props["html_url"] as string : string.Empty;
					// Convert.ToDateTime parses string values using the current culture's date
					// rules.
					newArticle.CreatedAt = props.ContainsKey("created_at") ? Convert.ToDateTime(props["created_at"]) : DateTime.MinValue;
					newArticle.UpdatedAt = props.ContainsKey("updated_at") ? Convert.ToDateTime(props["updated_at"]) : DateTime.MinValue;

					result.Add(newArticle);
				}
			}
		}
		return result;
	}

	public string GetBodyString()
	{
		string body = Body;
		// Swaps are applied in the dictionary's enumeration order, so a later swap also sees text
		// produced by earlier ones.
		foreach (var kvp in ZendeskManager.Instance.ArticleTextSwaps)
		{
			body = body.Replace(kvp.Key, kvp.Value);
		}

		// This removes opening anchor tags of exactly this form and keeps the link text, while
		// closing tags are stripped below. For example, See <a href="x">help</a>. becomes See
		// help.
		while (Regex.IsMatch(body, "<a href=\"(.*?)\">"))
		{
			body = Regex.Replace(body, "<a href=\"(.*?)\">", string.Empty);
		}

		body = body.Replace("</a>", string.Empty);

		return body;
	}
}

public class ZDComment
{
	public double ID { get; set; }
	public double AuthorID { get; set; }
	public string Body { get; set; }
	
	public static List<ZDComment> ParseZDComments(string json)
	{
		var result = new List<ZDComment>();
		if (json != null && json.Trim() != string.Empty)
		{
			var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			
			if (dict.ContainsKey("comments"))
			{
				var foundComments = dict["comments"] as List<object>;
				foreach (var comment in foundComments)
				{
					var newComment = new ZDComment();

					var props = comment as Dictionary<string, object>;

					newComment.ID = props.ContainsKey("id") ? Convert.ToDouble(props["id"]) : 0;
					newComment.AuthorID = props.ContainsKey("author_id") ? Convert.ToDouble(props["author_id"]) : 0;
					// The comment text comes from plain_body, not body.
					newComment.Body = props.ContainsKey("plain_body") ? props["plain_body"] as string : string.Empty;

					result.Add(newComment);
				}
			}
		}
		return result;
	}
}

public class ZDTicket
{
	/// <summary>
	/// This text is shown until the ticket has at least one comment.
	/// </summary>
	private const string DEFAULT_BODY_TEXT = "Loading...";

	public string Url { get; set; }
	public double ID { get; set; }
	public string Status { get; set; }
	public string Subject { get; set; }
	public string Description { get; set; }
	public double RequesterID { get; set; }
	public DateTime CreatedAt { get; set; }
	public DateTime UpdatedAt { get; set; }
	public string PlayerData { get; set; }

	public Dictionary<string, ZDUser> Users;
	public List<ZDComment> Comments;

	public static List<ZDTicket> ParseZDTicket(string json)
	{
		var result = new List<ZDTicket>();
		if (json != null && json.Trim() != string.Empty)
		{
			var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			
			if (dict.ContainsKey("requests"))
			{
				var foundTickets = dict["requests"] as List<object>;
				foreach (var ticket in foundTickets)
				{
					var newTicket = new ZDTicket();

					var props = ticket as Dictionary<string, object>;

					newTicket.Url = props.ContainsKey("url") ? props["url"] as string : string.Empty;
					newTicket.ID = props.ContainsKey("id") ? Convert.ToDouble(props["id"]) : 0;
					newTicket.Status = props.ContainsKey("status") ? props["status"] as string : string.Empty;
					newTicket.Subject = props.ContainsKey("subject") ? props["subject"] as string : string.Empty;
					newTicket.Description = props.ContainsKey("description") ? props["description"] as string : string.Empty;
					newTicket.RequesterID = props.ContainsKey("requester_id") ? Convert.ToDouble(props["requester_id"]) : 0;
					newTicket.CreatedAt = props.ContainsKey("created_at") ? Convert.ToDateTime(props["created_at"]) : DateTime.MinValue;
					newTicket.UpdatedAt = props.ContainsKey("updated_at") ? Convert.ToDateTime(props["updated_at"]) : DateTime.MinValue;

					// Find the info we crammed in the custom fields.
					if (props.ContainsKey("custom_fields"))
					{
						var customFieldsArr = props["custom_fields"] as List<object>;
						foreach (var customFieldRaw in customFieldsArr)
						{
							var customField = customFieldRaw as Dictionary<string, object>;
							var id = Convert.ToDouble(customField["id"]);
							
							// Only the custom field with this ID fills PlayerData; all other
							// custom fields are ignored.
							if (id == 28471327d)
							{
								newTicket.PlayerData = customField["value"] as string;
							}
						}
					}

					result.Add(newTicket);
				}
			}
		}
		return result;
	}

	public void ParseComments(string json)
	{
		// Both parsers deserialize the same JSON string, each reading its own top-level array.
		Users = ZDUser.ParseZDUsers(json);
		Comments = ZDComment.ParseZDComments(json);
	}

	public string GetAllCommentsString()
	{
		// The result is the placeholder when Comments is null or empty.
		string result = DEFAULT_BODY_TEXT;
		if (Comments != null && Comments.Count > 0)
		{
			result = string.Empty;
			foreach (var comment in Comments)
			{
				// Attach author name/prefix.
				result += "[";

				// An author ID of -1 marks a local comment added by AddTempComment.
				if (comment.AuthorID != -1d)
				{
					// The lookup key is the double's ToString, which matches the keys written by
					// ParseZDUsers.
					var author = Users[comment.AuthorID.ToString()];
					result += author.Name;

					if (author.Agent)
					{
						result += " (Agent)";
					}
				}
				else
				{
					// This is a comment stored from a player and needing to be sent to a Zendesk agent. 
					// The comment will display the player's registered email address.
					string requesterName = string.Empty;
					if (EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
					{
						requesterName = UserManager.Instance.User.Stats.RegisteredEmail;
					}

					result += requesterName;
				}

				result += "]";
				// Each comment renders as "[Name (Agent)]", a newline, the body, then another
				// newline.
				result += '\n';

				// Attach comment to output.
				result += comment.Body;
				result += '\n';
			}
		}

		return result;
	}

	public void AddTempComment(string comment)
	{
		var tempComment = new ZDComment();
		tempComment.Body = comment;
		// These -1 IDs are what GetAllCommentsString uses to detect a local comment.
		tempComment.ID = -1;
		tempComment.AuthorID = -1;

		// Comments must already be set, normally by ParseComments, before a temporary comment is
		// added.
		Comments.Add(tempComment);
	}
}

public class ZDUser
{
	public double ID { get; set; }
	public string Name { get; set; }
	public bool Agent { get; set; }

	public static Dictionary<string, ZDUser> ParseZDUsers(string json)
	{
		var result = new Dictionary<string, ZDUser>();
		if (json != null && json.Trim() != string.Empty)
		{
			var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			
			if (dict.ContainsKey("users"))
			{
				var foundUsers = dict["users"] as List<object>;
				foreach (var user in foundUsers)
				{
					var newUser = new ZDUser();

					var props = user as Dictionary<string, object>;

					newUser.ID = props.ContainsKey("id") ? Convert.ToDouble(props["id"]) : 0;
					newUser.Name = props.ContainsKey("name") ? props["name"] as string : string.Empty;
					// Convert.ToBoolean accepts a JSON boolean and also strings such as "true".
					newUser.Agent = props.ContainsKey("agent") ? Convert.ToBoolean(props["agent"]) : false;

					// When two users share an ID, the later one overwrites the earlier one.
					result[newUser.ID.ToString()] = newUser;
				}
			}
		}
		return result;
	}
}
