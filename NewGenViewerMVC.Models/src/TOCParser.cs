/*
 * Builds a navigable table-of-contents model from an XML master TOC plus per-book toc.toc or
 * index.html files. Parse reads the master file's first "tree" element and turns each top-level
 * set or book into a TreeViewBinding under an introduction root, recursing through
 * ProcessNextNode, ProcessSetNode, ProcessBookNode, ProcessChildNode and ProcessUlChildNode. As it
 * walks, these methods fill shared state: FLATTENED_BINDINGS receives the bindings they create,
 * and PHYSICS, TOPICS, BOOKS and TOPICS_AND_BOOKS gather distinct labels. Book directories met
 * during the walk are recorded in processedDirectories, so a later scan of the help folder adds
 * only the remaining directories that have their own toc.toc, under a "Custom User Help" root. A
 * static pair of methods builds a flat list for one directory without touching instance state.
 */
using System;
using System.Collections.Generic;
using HelpViewer.Lib;
using System.IO;
using System.Linq;
using System.Xml;
using System.Globalization;
using ToolsCommonLibrary;

namespace NewGenViewerMVC.Models
{
	/// <summary>
	///     Handles TOC parsing for the specified file. Will create the TreeView bindings necessary to display the TOC as a
	///     tree control.
	/// </summary>
	public class TOCParser : ITOCParser
	{
		/// <summary>
		/// Set only when a book name is first seen and its node's path attribute equals "ans_cmd";
		/// holds that binding's (topic, book) pair and otherwise keeps its default value.
		/// </summary>
		public KeyValuePair<string, string> MAPDL_COMMAND_REFERENCE_BOOK { get; private set; }
		public KeyValuePair<string, string> MAPDL_VM_PROBLEMS_BOOK { get; private set; }

		/// <summary>
		/// Empty when Parse was given a missing file; otherwise the introduction root's ID.
		/// </summary>
		public string INTRODUCTION_BINDING_ID { get; private set; }
		/// <summary>
		/// Top-level roots: the introduction binding, plus the custom help binding when at least
		/// one custom directory was found.
		/// </summary>
		public List<TreeViewBinding> BINDINGS { get; private set; }
		/// <summary>
		/// Book and TOC entries are added before their children, while set bindings are added after
		/// theirs.
		/// </summary>
		public List<TreeViewBinding> FLATTENED_BINDINGS { get; private set; }
		/// <summary>
		/// Distinct values from the books' semicolon-separated cat attributes, sorted at the end of
		/// Parse.
		/// </summary>
		public List<string> PHYSICS { get; private set; }
		/// <summary>
		/// Distinct topic names from top-level sets, top-level books and custom help books, sorted
		/// at the end of Parse.
		/// </summary>
		public List<string> TOPICS { get; private set; }
		/// <summary>
		/// Distinct book names, gathered only from bindings under a set and sorted at the end of
		/// Parse.
		/// </summary>
		public List<string> BOOKS { get; private set; }

		private readonly IFileSystemTools _fileSystem;
		/// <summary>
		/// Maps a topic to its distinct book names; filled only from set children whose BookName is
		/// non-empty.
		/// </summary>
		public Dictionary<string, List<string>> TOPICS_AND_BOOKS { get; private set; }

		/// <summary>
		/// Normalised full paths of book directories already handled; InitializeProperties does not
		/// reset it, so entries from earlier Parse calls on this instance remain.
		/// </summary>
		private List<string> processedDirectories = new List<string>();

		/// <summary>
		/// Construct this instance.
		/// </summary>
		public TOCParser(IFileSystemTools fileSystem = null)
		{
			// With no argument, the shared FileSystemToolsImpl.Instance is used.
			_fileSystem = fileSystem ?? FileSystemToolsImpl.Instance;
			// Gives every collection a value before Parse is first called.
			InitializeProperties();
		}

		/// <summary>
		/// Rebuilds all collections from the master TOC at tocPath, and uses the directory that
		/// holds it as the root for every relative path.
		/// </summary>
		public void Parse(string tocPath)
		{
			if (!_fileSystem.FileExists(tocPath))
			{
				// Cleared before throwing, while the other collections keep the results of any
				// earlier Parse, because the reset below has not run yet.
				INTRODUCTION_BINDING_ID = string.Empty;
				throw new FileNotFoundException(tocPath);
			}

			// For example, tocPath "/docs/toc.xml" gives the root "/docs".
			var rootDirectory = Path.GetDirectoryName(tocPath);

			InitializeProperties();

			// Add the introduction binding
			var introduction = new TreeViewBinding
			{
				Title = "Melmedex Documentation",
				LongTitle = "Melmedex Documentation",
				BindingID = "introduction.html",
				FileLocation = rootDirectory + Path.DirectorySeparatorChar + "introduction.html",
				Discipline = "MELMEDEX",
				Breadcrumb = ""
			};

			// The introduction is both the first root and the first flattened entry; top-level
			// sets and books become its children below.
			INTRODUCTION_BINDING_ID = introduction.BindingID;
			BINDINGS.Add(introduction); // Add to the bindings list
			FLATTENED_BINDINGS.Add(introduction);

			var xml = new XmlDocument();
			// A null resolver keeps Load from fetching external DTDs or entities.
			xml.XmlResolver = null;

			// FileShare.ReadWrite allows the open even while another handle has the file open for
			// writing.
			using (System.IO.Stream stream = _fileSystem.OpenFile(tocPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
			{
				xml.Load(stream);

				// If the document has no "tree" element, bookRoot[0] is null and the next line
				// throws.
				var bookRoot = xml.GetElementsByTagName("tree");

				var childNodes = bookRoot[0].ChildNodes;

				// Chains top-level bindings: each new set or book gets the previous one as
				// PreviousSibiling.
				TreeViewBinding prevChildBinding = null;

				foreach(XmlNode currentNode in childNodes)
				{
					// If the node is a SET or BOOK, it will be processed below
					if(currentNode.Name == "set")
					{
						var parentBinding = new TreeViewBinding();
						// Linked before visibility is checked, so a hidden set still becomes the
						// previous sibling of the next node.
						parentBinding.PreviousSibiling = prevChildBinding;
						prevChildBinding = parentBinding;

						string title = string.Empty;
						// Passed down to every child unless a disc attribute overrides it.
						string discipline = "MELMEDEX";

						if(currentNode.Attributes != null)
						{
							if(currentNode.Attributes.GetNamedItem("disc") != null)
							{
								discipline = currentNode.Attributes.GetNamedItem("disc").Value;
							}

							// The title and target attributes must exist here or a
							// NullReferenceException follows; for example, target "a\b.html" gives
							// the ID "help/a/b.html".
							title = currentNode.Attributes["title"].Value;
							string bindingID = "help/" + currentNode.Attributes["target"].Value.Replace("\\", "/");
							string location = rootDirectory + Path.DirectorySeparatorChar + bindingID;

							// Compared case-insensitively; any value other than "always" or
							// "false" keeps the default visibility.
							if(currentNode.Attributes["visible"] != null)
							{
								if(currentNode.Attributes["visible"].Value.ToLower().Equals("always"))
								{
									parentBinding.Visible = TreeViewBinding.Visibility.Always;
								}
								else if(currentNode.Attributes["visible"].Value.ToLower().Equals("false"))
								{
									parentBinding.Visible = TreeViewBinding.Visibility.Never;
								}
							}

							parentBinding.Discipline = discipline;
							parentBinding.FileLocation = location;
							parentBinding.BindingID = bindingID;
							parentBinding.Title = title;
							// A top-level set's title becomes the topic of all its descendants.
							parentBinding.TopicName = title;
							parentBinding.LongTitle = title;
							parentBinding.Breadcrumb = "";

							// A hidden set is dropped with its whole subtree, and it never reaches
							// FLATTENED_BINDINGS or TOPICS.
							if(parentBinding.Visible == TreeViewBinding.Visibility.Never)
							{
								continue;
							}
						}

						// Children receive this title as the topic and a null book, so each
						// child's BookName becomes its own title.
						XmlNodeList children = currentNode.ChildNodes;

						foreach(XmlNode child in children)
						{
							// At the top level the breadcrumb is empty, so children get just the
							// set title, e.g. "Mechanics".
							string newBreadcrumb = (!String.IsNullOrEmpty(parentBinding.Breadcrumb)
								? parentBinding.Breadcrumb + @" > "
								: "") + parentBinding.Title;

							// Null comes back for books with neither toc.toc nor index.html, and
							// for empty nested sets whose target file is missing.
							var binding = ProcessNextNode(child, title, null, newBreadcrumb, rootDirectory, discipline);

							if(binding != null)
							{
								parentBinding.Children.Add(binding);

								// Only bindings with a book name feed BOOKS and TOPICS_AND_BOOKS.
								if(!String.IsNullOrEmpty(binding.BookName))
								{
									if(!BOOKS.Contains(binding.BookName))
									{
										BOOKS.Add(binding.BookName);
										
										// Checked only the first time a book name appears, so a
										// later book with the same name does not replace the pair.
										if (child.Attributes["path"] != null && child.Attributes["path"].Value == "ans_cmd")
										{
											MAPDL_COMMAND_REFERENCE_BOOK = new KeyValuePair<string, string>(binding.TopicName, binding.BookName);
										}
										if (child.Attributes["path"] != null && child.Attributes["path"].Value == "ans_vm")
										{
											MAPDL_VM_PROBLEMS_BOOK = new KeyValuePair<string, string>(binding.TopicName, binding.BookName);
										}
									}

									// The topic key is created when its first book is seen.
									if(!TOPICS_AND_BOOKS.ContainsKey(binding.TopicName))
									{
										TOPICS_AND_BOOKS.Add(binding.TopicName, new List<string>());
									}

									if(!TOPICS_AND_BOOKS[binding.TopicName].Contains(binding.BookName))
									{
										TOPICS_AND_BOOKS[binding.TopicName].Add(binding.BookName);
									}
								}
							}
						}

						// A set stays if it has no child nodes at all or at least one child
						// produced a binding; a set whose children all returned null is dropped.
						if(children.Count == 0 || parentBinding.Children.Count > 0)
						{
							// Top-level sets enter the flattened list only here, after their
							// descendants.
							FLATTENED_BINDINGS.Add(parentBinding);
							introduction.Children.Add(parentBinding);

							if(!TOPICS.Contains(parentBinding.TopicName))
							{
								TOPICS.Add(parentBinding.TopicName);
							}
						}
					}
					else if(currentNode.Name == "book")
					{
						// Top-level books follow the same default discipline and disc override as
						// sets.
						string discipline = "MELMEDEX";

						if (currentNode.Attributes != null && currentNode.Attributes.GetNamedItem("disc") != null)
						{
							discipline = currentNode.Attributes.GetNamedItem("disc").Value;
						}
						TreeViewBinding.Visibility visibility = TreeViewBinding.Visibility.Default;

						// The visible value is case-insensitive. Anything other than "always" or
						// "false" leaves it Default.
						if (currentNode.Attributes != null && currentNode.Attributes["visible"] != null && currentNode.Attributes["visible"] != null)
						{
							if (currentNode.Attributes["visible"].Value.ToLower().Equals("always"))
							{
								visibility = TreeViewBinding.Visibility.Always;
							}
							else if (currentNode.Attributes["visible"].Value.ToLower().Equals("false"))
							{
								visibility = TreeViewBinding.Visibility.Never;
							}
						}

						// A hidden book is not built, but its directory is recorded so the custom
						// help scan skips it.
						if (visibility == TreeViewBinding.Visibility.Never)
						{
							string bindingID = "help/" + currentNode.Attributes["path"].Value.Replace("\\", "/");

							string printableBookPath = Path.Combine(rootDirectory, bindingID);

							// Both separators become the platform separator, matching
							// ProcessBookNode, so the string comparison against the directory
							// listing can match.
							printableBookPath = printableBookPath.Replace("/", Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture));
							printableBookPath = printableBookPath.Replace("\\", Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture));
							processedDirectories.Add(printableBookPath);
						}
						else
						{
							// prevChildBinding is updated even when the result is null, so the
							// next sibling then gets a null PreviousSibiling.
							var prevBinding = prevChildBinding;
							// With a null topic, the book's title becomes its topic and BookName
							// stays null, so top-level books never enter BOOKS.
							TreeViewBinding binding = ProcessNextNode(currentNode, null, null, "", rootDirectory, discipline);
							prevChildBinding = binding;

							if(binding != null)
							{
								binding.PreviousSibiling = prevBinding;
								// Set after processing, so the visibility is Default or Always,
								// never Never.
								binding.Visible = visibility;
								// ProcessBookNode has already put this binding into
								// FLATTENED_BINDINGS.
								introduction.Children.Add(binding);

								if(!TOPICS.Contains(binding.TopicName))
								{
									TOPICS.Add(binding.TopicName);
								}
							}
						}
					}
				}
			}

			// Add custom help directories
			var helpDirectories = _fileSystem.DirectoryGetDirectories(rootDirectory + Path.DirectorySeparatorChar + "help");

			// Gets no Discipline, and is added to BINDINGS only if at least one custom directory
			// was loaded.
			var customHelp = new TreeViewBinding
			{
				LongTitle = "Custom User Help",
				Title = "Custom User Help",
				BindingID = "customHelp.html",
				FileLocation = rootDirectory + Path.DirectorySeparatorChar + "customHelp.html",
				Breadcrumb = ""
			};

			foreach(var directory in helpDirectories)
			{
				// An exact string match, so it excludes a directory only when the listing uses the
				// same separators and casing as the recorded path.
				if(processedDirectories.Contains(directory))
				{
					continue;
				}

				// A remaining subdirectory counts only if it has its own toc.toc.
				var tocPathForHelpDirectory = Path.Combine(directory, "toc.toc");

				// The existence check calls File.Exists directly, while the open below goes
				// through _fileSystem.
				if(!File.Exists(tocPathForHelpDirectory))
				{
					continue;
				}

				using(System.IO.Stream stream =  _fileSystem.OpenFile(tocPathForHelpDirectory, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					// Reuses the XmlDocument; Load replaces its previous content.
					xml.Load(stream);

					var bookRoot = xml.GetElementsByTagName("toc");

					// The first child of "toc" is the book entry (href, title2, text); a second
					// child, if present, holds the nested entries.
					var childNodes = bookRoot[0].ChildNodes;

					var bookPath = directory + Path.DirectorySeparatorChar + childNodes[0].Attributes["href"].Value;
					var title = childNodes[0].InnerText;
					var longTitle = childNodes[0].Attributes["title2"].Value;

					// For example, root "/docs", directory "/docs/help/extra" and href
					// "start.html" give the ID "help/extra/start.html".
					var binding = new TreeViewBinding
					{
						FileLocation = bookPath,
						BindingID = directory.Replace(rootDirectory + Path.DirectorySeparatorChar, "").Replace("\\", "/") + "/" + childNodes[0].Attributes["href"].Value.Replace("\\", "/"),
						Title = title,
						LongTitle = longTitle,
						TopicName = longTitle,
						Breadcrumb = customHelp.Breadcrumb
					};

					if(!TOPICS.Contains(binding.TopicName))
					{
						TOPICS.Add(binding.TopicName);
					}

					customHelp.Children.Add(binding);
					// Only the children are flattened; the custom help root itself never enters
					// FLATTENED_BINDINGS.
					FLATTENED_BINDINGS.Add(binding);

					if(childNodes.Count > 1)
					{
						string newBreadcrumb = (!String.IsNullOrEmpty(binding.Breadcrumb)
							? binding.Breadcrumb + @" > "
							: "") + binding.Title;

						// The topic is non-null and the book is null, so each first-level entry's
						// BookName becomes its own title; discipline is empty and physics is null.
						binding.Children = ProcessChildNode(childNodes[1], rootDirectory, directory.Replace(rootDirectory + Path.DirectorySeparatorChar, "").Replace("\\", "/"), binding.TopicName, binding.BookName, newBreadcrumb, null, "");
					}
				}
			}
			
			if(customHelp.Children.Count > 0)
			{
				BINDINGS.Add(customHelp);
			}

			// Sorted with the default string comparer once every contribution is in.
			PHYSICS.Sort();
			TOPICS.Sort();
			BOOKS.Sort();
		}

		/// <summary>
		/// Returns a depth-first flat list for one book directory, or an empty list if it has no
		/// toc.toc. The root is the directory's parent, so "/docs/help/extra" gives IDs such as
		/// "extra/start.html".
		/// </summary>
		public static List<TreeViewBinding> GetFlattenedBindingsForDirectory(string directory, IFileSystemTools fileSystem = null)
		{
			if(fileSystem == null)
			{
				fileSystem = FileSystemToolsImpl.Instance;
			}

			var bindings = new List<TreeViewBinding>();

			var path = Path.Combine(directory, "toc.toc");
			var fsXml = new XmlDocument();
			fsXml.XmlResolver = null;

			// Uses File.Exists directly, while the open below goes through the given file system.
			if(File.Exists(path))
			{
				var rootDirectory = Path.GetDirectoryName(directory);

				using(System.IO.Stream stream = fileSystem.OpenFile(path, System.IO.FileMode.Open,System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					fsXml.Load(stream);

					var bookRoot = fsXml.GetElementsByTagName("toc");
					var childNodes = bookRoot[0].ChildNodes;
					var bookPath = directory + Path.DirectorySeparatorChar + childNodes[0].Attributes["href"].Value;
					var title = childNodes[0].InnerText;
					var longTitle = childNodes[0].Attributes["title2"].Value;
					var modifiedDirectory = directory.Replace(rootDirectory + Path.DirectorySeparatorChar, "").Replace("\\", "/");

					var binding = new TreeViewBinding
					{
						FileLocation = bookPath,
						BindingID = directory.Replace(rootDirectory + Path.DirectorySeparatorChar, "").Replace("\\", "/") + "/" + childNodes[0].Attributes["href"].Value.Replace("\\", "/"),
						Title = title,
						LongTitle = longTitle,
						Breadcrumb = "",
						TopicName = title,
						BookName = null
					};

					bindings.Add(binding);

					if(childNodes.Count > 1)
					{
						string newBreadcrumb = (!String.IsNullOrEmpty(binding.Breadcrumb)
							? binding.Breadcrumb + @" > "
							: "") + binding.Title;

						// categoriesArr and typesArr are passed as null, and physics is null as
						// well.
						bindings.AddRange(GetFlattenedChildBindingsForDirectory(childNodes[1], rootDirectory, modifiedDirectory, binding.TopicName, binding.BookName, newBreadcrumb, null, null, null, ""));
					}
				}
			}

			return bindings;
		}

		/// <summary>
		/// Static counterpart of ProcessChildNode: it walks the same dt/dd structure but returns a
		/// flat list and sets no Children; categoriesArr and typesArr are only passed along.
		/// </summary>
		private static List<TreeViewBinding> GetFlattenedChildBindingsForDirectory(XmlNode node, string rootDirectory, string relativeChildNodePath, string topic, string book, string breadcrumb, string[] physicsArr, string[] categoriesArr, string[] typesArr, string discipline, string chapter = "")
		{
			List<TreeViewBinding> flattenedList = new List<TreeViewBinding>();
			string newChapter = chapter;

			foreach(XmlNode currentNode in node.ChildNodes)
			{
				// Expects dt > element > element, where the innermost element holds href and the
				// title text; dd nodes are reached through NextSibling.
				if(currentNode.Name == "dt" && currentNode.FirstChild.FirstChild.Attributes != null)
				{
					var bindingID = relativeChildNodePath + "/" + currentNode.FirstChild.FirstChild.Attributes["href"].Value;
					var location = rootDirectory + Path.DirectorySeparatorChar + bindingID;
					var title = currentNode.FirstChild.FirstChild.InnerText;

					// At the top level each entry becomes its own chapter, and that chapter is
					// passed to all its descendants.
					if(String.IsNullOrEmpty(chapter))
					{
						newChapter = title;
					}

					var longTitle = title;

					if(currentNode.FirstChild.Attributes != null && currentNode.FirstChild.Attributes["title2"] != null)
					{
						longTitle = currentNode.FirstChild.Attributes["title2"].Value;
					}

					var tocBinding = new TreeViewBinding
					{
						Chapter = newChapter,
						Discipline = discipline,
						FileLocation = location,
						BindingID = bindingID,
						Title = title,
						LongTitle = longTitle,
						TopicName = topic ?? title,
						BookName = topic == null ? null : (String.IsNullOrEmpty(book) ? title : book),
						Breadcrumb = breadcrumb,
						Physics = physicsArr
					};

					flattenedList.Add(tocBinding);

					// A following dd holds the children in its first child.
					if(currentNode.NextSibling != null && currentNode.NextSibling.Name == "dd")
					{
						string newBreadcrumb = (!String.IsNullOrEmpty(tocBinding.Breadcrumb)
							? tocBinding.Breadcrumb + @" > "
							: "") + tocBinding.Title;
						flattenedList.AddRange(GetFlattenedChildBindingsForDirectory(currentNode.NextSibling.FirstChild, rootDirectory, relativeChildNodePath, tocBinding.TopicName, tocBinding.BookName, newBreadcrumb, physicsArr, categoriesArr, typesArr, discipline, newChapter));
					}
				}
			}

			return flattenedList;
		}

		/// <summary>
		/// Matched case-insensitively; anything else, text nodes included, goes to ProcessBookNode,
		/// which returns a binding with only Discipline set when the node has no attributes.
		/// </summary>
		private TreeViewBinding ProcessNextNode(XmlNode node, string topic, string book, string breadcrumb, string rootDirectory, string discipline)
		{
			return node.Name.ToLower().Equals("set") ? ProcessSetNode(node, topic, book, breadcrumb, rootDirectory, discipline) : ProcessBookNode(node, topic, book, breadcrumb, rootDirectory, discipline);
		}

		/// <summary>
		/// A "false" visible value is stored in Visible, but the set is still built and returned.
		/// </summary>
		private TreeViewBinding ProcessSetNode(XmlNode node, string topic, string book, string breadcrumb, string rootDirectory, string discipline)
		{
			var previousSiblingBinding = new TreeViewBinding();

			var parentBinding = new TreeViewBinding();

			parentBinding.PreviousSibiling = previousSiblingBinding;
			parentBinding.Discipline = discipline;

			string title = string.Empty;

			if(node.Attributes != null)
			{
				if(node.Attributes.GetNamedItem("disc") != null)
				{
					// Overrides the discipline only for this set's own children.
					discipline = node.Attributes.GetNamedItem("disc").Value;
				}

				title = node.Attributes["title"].Value;
				string bindingID = "help/" + node.Attributes["target"].Value.Replace("\\", "/");
				string location = rootDirectory + Path.DirectorySeparatorChar + bindingID;

				if(node.Attributes["visible"] != null)
				{
					if(node.Attributes["visible"].Value.ToLower().Equals("always"))
					{
						parentBinding.Visible = TreeViewBinding.Visibility.Always;
					}
					else if(node.Attributes["visible"].Value.ToLower().Equals("false"))
					{
						parentBinding.Visible = TreeViewBinding.Visibility.Never;
					}
				}

				parentBinding.Discipline = discipline;
				parentBinding.FileLocation = location;
				parentBinding.BindingID = bindingID;
				parentBinding.Title = title;
				// A nested set inherits the topic; only a set reached with a null topic names one.
				parentBinding.TopicName = topic ?? title;
				parentBinding.BookName = topic == null ? null : (String.IsNullOrEmpty(book) ? title : book);
				parentBinding.Breadcrumb = breadcrumb;
				parentBinding.LongTitle = title;
			}

			// For example, breadcrumb "Mechanics" and title "Solids" give children "Mechanics >
			// Solids".
			foreach(XmlNode child in node.ChildNodes)
			{
				string newBreadcrumb = (!String.IsNullOrEmpty(parentBinding.Breadcrumb)
					? parentBinding.Breadcrumb + @" > "
					: "") + parentBinding.Title;

				var binding = ProcessNextNode(child, parentBinding.TopicName, parentBinding.BookName, newBreadcrumb, rootDirectory, discipline);

				if(binding != null)
				{
					// Add to this parent's array of children
					parentBinding.Children.Add(binding);

					if(!String.IsNullOrEmpty(binding.BookName))
					{
						if(!BOOKS.Contains(binding.BookName))
						{
							BOOKS.Add(binding.BookName);
							
							if (child.Attributes["path"] != null && child.Attributes["path"].Value == "ans_cmd")
							{
								MAPDL_COMMAND_REFERENCE_BOOK = new KeyValuePair<string, string>(binding.TopicName, binding.BookName);
							}
							if (child.Attributes["path"] != null && child.Attributes["path"].Value == "ans_vm")
							{
								MAPDL_VM_PROBLEMS_BOOK = new KeyValuePair<string, string>(binding.TopicName, binding.BookName);
							}
						}

						if(!TOPICS_AND_BOOKS.ContainsKey(binding.TopicName))
						{
							TOPICS_AND_BOOKS.Add(binding.TopicName, new List<string>());
						}

						if(!TOPICS_AND_BOOKS[binding.TopicName].Contains(binding.BookName))
						{
							TOPICS_AND_BOOKS[binding.TopicName].Add(binding.BookName);
						}
					}
				}
			}

			// A childless set is kept only if its target file exists on disk.
			if(parentBinding.Children.Count == 0 && !File.Exists(parentBinding.FileLocation))
			{
				return null;
			}

			// Added after its children, so descendants come first in FLATTENED_BINDINGS.
			FLATTENED_BINDINGS.Add(parentBinding);

			return parentBinding;
		}

		/// <summary>
		/// Determines and returns the <see cref="TreeViewBinding" /> for the book being processed.
		/// </summary>
		/// <param name="node">The XML node being processed.</param>
		/// <returns><see cref="TreeViewBinding" /> representing the given book.</returns>
		private TreeViewBinding ProcessBookNode(XmlNode node, string topic, string book, string breadcrumb, string rootDirectory, string discipline)
		{
			var binding = new TreeViewBinding();
			binding.Discipline = discipline;

			if(node.Attributes != null)
			{
				// The path attribute is required on any book that has attributes.
				var bookPath = "help/" + node.Attributes["path"].Value.Replace("\\", "/");
				// Physics values are added before the directory is checked, so books that later
				// return null still contribute.
				var physicsArr = GetAttribute(node, "cat");

				foreach(var physic in physicsArr)
				{
					if(!PHYSICS.Contains(physic))
					{
						PHYSICS.Add(physic);
					}
				}

				var completePath = Path.Combine(rootDirectory, bookPath);
				completePath = completePath.Replace("/", Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture));
				completePath = completePath.Replace("\\", Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture));
				// Recorded whether or not the directory exists, which also keeps it out of the
				// custom help scan.
				processedDirectories.Add(completePath);

				var localOVPath = Path.Combine(completePath, "toc.toc");
				var localHelpPath = Path.Combine(completePath, "index.html");

				// toc.toc is preferred over index.html when both exist.
				if(_fileSystem.DirectoryExists(completePath) && _fileSystem.FileExists(localOVPath))
				{
					var newXml = new XmlDocument();
					newXml.XmlResolver = null;

					using(System.IO.Stream stream = _fileSystem.OpenFile(localOVPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
					{
						newXml.Load(stream);

						var bookRoot = newXml.GetElementsByTagName("toc");

						var childNodes = bookRoot[0].ChildNodes;

						var bookLinkPath = completePath + Path.DirectorySeparatorChar + childNodes[0].Attributes["href"].Value;
						var bookTitle = childNodes[0].InnerText;
						var bookLongTitle = childNodes[0].Attributes["title2"].Value;

						binding.FileLocation = bookLinkPath;
						// Unlike the book path, the href is appended without converting
						// backslashes.
						binding.BindingID = bookPath + "/" + childNodes[0].Attributes["href"].Value;
						binding.Title = bookTitle;
						binding.LongTitle = bookLongTitle;
						binding.TopicName = topic ?? bookTitle;
						binding.BookName = topic == null ? null : (String.IsNullOrEmpty(book) ? bookTitle : book);
						binding.Breadcrumb = breadcrumb;
						binding.Physics = physicsArr;

						FLATTENED_BINDINGS.Add(binding);

						if(childNodes.Count > 1)
						{
							string newBreadcrumb = (!String.IsNullOrEmpty(binding.Breadcrumb)
								? binding.Breadcrumb + @" > "
								: "") + binding.Title;

							binding.Children = ProcessChildNode(childNodes[1], rootDirectory, bookPath, binding.TopicName, binding.BookName, newBreadcrumb, physicsArr, discipline);
						}
					}
				}
				else if(_fileSystem.DirectoryExists(completePath) && _fileSystem.FileExists(localHelpPath))
				{
					// index.html is loaded as XML, so it must be well-formed for Load to succeed.
					var html = new XmlDocument();
					html.XmlResolver = null;
					using(System.IO.Stream stream = _fileSystem.OpenFile(localHelpPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
					{
						html.Load(stream);

						// The document must contain a title element, or the next line throws.
						XmlNode titleNode = html.SelectSingleNode("//title");
						var bookTitle = titleNode.InnerText;

						var bookLongTitle = bookTitle;

						if(titleNode.Attributes["title2"] != null)
						{
							bookLongTitle = titleNode.Attributes["title2"].Value;
						}

						binding.FileLocation = localHelpPath;
						binding.BindingID = bookPath + "/index.html";
						binding.Title = bookTitle;
						binding.LongTitle = bookLongTitle;
						binding.TopicName = topic ?? bookTitle;
						binding.BookName = topic == null ? null : (String.IsNullOrEmpty(book) ? bookTitle : book);
						binding.Breadcrumb = breadcrumb;
						binding.Physics = physicsArr;

						FLATTENED_BINDINGS.Add(binding);

						// The element with id "toc_marker" must exist, because ProcessUlChildNode
						// reads its ChildNodes.
						XmlNode childToc = html.SelectSingleNode("//*[@id='toc_marker']");

						string newBreadcrumb = (!String.IsNullOrEmpty(binding.Breadcrumb)
							? binding.Breadcrumb + @" > "
							: "") + binding.Title;

						binding.Children = ProcessUlChildNode(childToc, rootDirectory, bookPath, binding.TopicName, binding.BookName, newBreadcrumb, physicsArr, discipline);
					}
				}
				else
				{
					// With neither file present the caller gets null and drops the book.
					return null;
				}
			}

			// A node with no attributes comes back with only Discipline set.
			return binding;
		}

		/// <summary>
		/// Builds the Children tree from dt/dd pairs and adds each entry to FLATTENED_BINDINGS
		/// before its descendants.
		/// </summary>
		private List<TreeViewBinding> ProcessChildNode(XmlNode node, string rootDirectory, string relativeChildNodePath, string topic, string book, string breadcrumb, string[] physicsArr, string discipline, string chapter = "")
		{
			var childrenArray = new List<TreeViewBinding>(0);
			var newChapter = chapter;

			foreach(XmlNode currentNode in node.ChildNodes)
			{
				// The dt must have a first child that itself has a first child, or this line
				// throws.
				if(currentNode.Name == "dt" && currentNode.FirstChild.FirstChild.Attributes != null)
				{
					var bindingID = relativeChildNodePath + "/" + currentNode.FirstChild.FirstChild.Attributes["href"].Value;
					var location = rootDirectory + Path.DirectorySeparatorChar + bindingID;
					var title = currentNode.FirstChild.FirstChild.InnerText;

					if(String.IsNullOrEmpty(chapter))
					{
						newChapter = title;
					}

					var longTitle = title;

					if(currentNode.FirstChild.Attributes != null && currentNode.FirstChild.Attributes["title2"] != null)
					{
						longTitle = currentNode.FirstChild.Attributes["title2"].Value;
					}

					var tocBinding = new TreeViewBinding
					{
						Chapter = newChapter,
						Discipline = discipline,
						FileLocation = location,
						BindingID = bindingID,
						Title = title,
						LongTitle = longTitle,
						TopicName = topic ?? title,
						BookName = topic == null ? null : (String.IsNullOrEmpty(book) ? title : book),
						Breadcrumb = breadcrumb,
						Physics = physicsArr
					};

					FLATTENED_BINDINGS.Add(tocBinding);

					if(currentNode.NextSibling != null && currentNode.NextSibling.Name == "dd")
					{
						string newBreadcrumb = (!String.IsNullOrEmpty(tocBinding.Breadcrumb)
							? tocBinding.Breadcrumb + @" > "
							: "") + tocBinding.Title;
						tocBinding.Children = ProcessChildNode(currentNode.NextSibling.FirstChild, rootDirectory, relativeChildNodePath, tocBinding.TopicName, tocBinding.BookName, newBreadcrumb, physicsArr, discipline, newChapter);
					}

					childrenArray.Add(tocBinding);
				}
			}

			return childrenArray;
		}
		
		/// <summary>
		/// Each child of the list element becomes one binding: a link sets its target, text sets a
		/// label, and a nested ul becomes its children.
		/// </summary>
		private List<TreeViewBinding> ProcessUlChildNode(XmlNode ulNode, string rootDirectory, string relativeChildNodePath, string topic, string book, string breadcrumb, string[] physicsArr, string discipline, string chapter = "")
		{
			var childrenArray = new List<TreeViewBinding>(0);

			foreach(XmlNode childNode in ulNode.ChildNodes)
			{
				var tocBinding = new TreeViewBinding();
				tocBinding.Discipline = discipline;

				string parentName = string.Empty;
				foreach(XmlNode currentNode in childNode.ChildNodes)
				{
					if (currentNode.Name == "a")
					{
						var bindingLink = currentNode.Attributes.GetNamedItem("href").Value;
						// A label earlier in the same item prefixes the link text, e.g. label
						// "Part 1" and link "Intro" give "Part 1 Intro".
						var nodeName = (!string.IsNullOrEmpty(parentName)? parentName + " " :"" ) + currentNode.InnerText;
						// Reassigning the parameter carries the latest name into nested lists
						// processed later in this call.
						chapter = nodeName;
						tocBinding.Chapter = chapter;
						tocBinding.BindingID = relativeChildNodePath + "/" + bindingLink ;
						tocBinding.FileLocation = rootDirectory + Path.DirectorySeparatorChar + tocBinding.BindingID;
						tocBinding.Title = nodeName;
						tocBinding.LongTitle = nodeName;
						tocBinding.TopicName = topic ?? nodeName;
						tocBinding.BookName = topic == null ? null : (String.IsNullOrEmpty(book) ? nodeName : book);
						tocBinding.Breadcrumb = breadcrumb;
						tocBinding.Physics = physicsArr;
					}
					//a text label becomes the parent name; if the label has child items they are processed recursively below
					if(currentNode.NodeType == XmlNodeType.Text)
					{
						// The trimmed label also serves as BindingID, and no FileLocation is set.
						var name = parentName = currentNode.InnerText.Trim();
						chapter = name;

						tocBinding.BindingID = name;
						tocBinding.Chapter = chapter;
						tocBinding.Title = name;
						tocBinding.LongTitle = name;
						tocBinding.TopicName = topic ?? name;
						// A null check here, unlike IsNullOrEmpty elsewhere, so an empty book
						// string stays empty.
						tocBinding.BookName = topic == null ? null : book ?? name;
						tocBinding.Breadcrumb = breadcrumb;
						tocBinding.Physics = physicsArr;
					}

					// The breadcrumb uses the current Title, so a nested ul sees only the label or
					// link that came before it.
					if(currentNode.Name == "ul")
					{
						string newBreadcrumb = (!String.IsNullOrEmpty(tocBinding.Breadcrumb)
							? tocBinding.Breadcrumb + @" > "
							: "") + tocBinding.Title;
						tocBinding.Children = ProcessUlChildNode(currentNode, rootDirectory, relativeChildNodePath, tocBinding.TopicName, tocBinding.BookName, newBreadcrumb, physicsArr, discipline, chapter);
					}
				}

				// Added even when the item held no link or text, and it leaves with only
				// Discipline set.
				childrenArray.Add(tocBinding);
				FLATTENED_BINDINGS.Add(tocBinding);
			}

			return childrenArray;
		}
		/// <summary>
		/// Replaces each collection rather than clearing it, so lists handed out from an earlier
		/// Parse keep their old content.
		/// </summary>
		private void InitializeProperties()
		{
			BINDINGS = new List<TreeViewBinding>();
			FLATTENED_BINDINGS = new List<TreeViewBinding>();
			PHYSICS = new List<string>();
			TOPICS = new List<string>();
			BOOKS = new List<string>();
			TOPICS_AND_BOOKS = new Dictionary<string, List<string>>();
		}

		/// <summary>
		/// Splits on ';', drops empty pieces, then trims: "Fluids; Thermal;" gives
		/// ["Fluids","Thermal"], and "a; ;b" gives ["a","","b"], because trimming happens after the
		/// removal; a missing attribute gives an empty array.
		/// </summary>
		private string[] GetAttribute(XmlNode node, string attribute)
		{
			if(node.Attributes == null)
			{
				return new string[0];
			}

			var StringArray = (node.Attributes[attribute] != null
				? node.Attributes[attribute].Value
				: string.Empty).Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
			return StringArray;
		}

		private void AddTreeViewBindingMetaData(TreeViewBinding binding)
		{

		}
	}
}
