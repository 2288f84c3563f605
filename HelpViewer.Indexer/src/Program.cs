/*
 * Command-line tool that builds, derives or merges Lucene search indexes for help content,
 * choosing the work from the -operation option. Main validates the input directories and RAM
 * limit, optionally deletes the output directory, creates it if it is missing, then runs one
 * switch case. BUILD and CUSTOM_HELP walk a tree of TOC bindings through GetHelpFiles, which
 * parses each referenced HTML file, merges metadata from duplicate TOC entries via GetFileData and
 * attaches videos, then hands the HelpFile list to HelpViewerIndex.AddOrUpdateContent. SPELL and
 * AUTO derive secondary indexes from an existing index, and the MERGE cases combine existing
 * indexes. processedFileList is static and is not cleared, so within one run each file location is
 * indexed at most once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HelpViewer.Lib;
using HelpViewer.LuceneIndex;
using Lucene.Net.Util;
using NewGenViewerMVC.Models;
using ToolsCommonLibrary.CommandLine;
using ToolsCommonLibrary;
using LuceneIndex;

namespace HelpViewer.Indexer
{
	public class Program
	{
		#region Column indexes in toc csv files

		/// <summary>
		/// Slot indexes into the array returned by GetFileData; that array has six slots but only
		/// these five are filled.
		/// </summary>
		private const int TITLE = 0;
		private const int PHYSICS = 1;
		private const int TOPICS = 2;
		private const int BOOKS = 3;
		private const int CHAPTER = 4;

		#endregion

		/// <summary>
		/// Holds full FileLocation strings, including any #fragment, that have already become a
		/// HelpFile. It persists across recursive GetHelpFiles calls, so repeated TOC entries for
		/// one location yield a single HelpFile.
		/// </summary>
		static private List<string> processedFileList = new List<string>();
		private static List<TreeViewBinding> flatToc;

		static void Main(string[] args)
		{
			// Default RAM limit in MB, passed to every indexing call unless -maxRamMB overrides
			// it.
			var maximumAmountRam = 32;

			var cli = new CLI(args);

			cli.AddOption("-operation", "BUILD, AUTO, SPELL, MERGE, MERGE_FORMAT, CUSTOM_HELP", true, 1);
			cli.AddOption("-outputDir", HelpViewerIndexerStrings.CommandLineArgOutputIndexDirectory, true, 1);
			cli.AddOption("-inputDir", HelpViewerIndexerStrings.CommandLineArgInputDirectory, true, 0, true);
			cli.AddOption("-format", HelpViewerIndexerStrings.CommandLineArgFormat, false, 1, false, false);
			cli.AddOption("-removePreviousIndex", HelpViewerIndexerStrings.CommandLineArgRemovePreviousIndex, false, 0);
			cli.AddOption("-maxRamMB", HelpViewerIndexerStrings.CommandLineArgMaxRam, false, 1, false, true);
			cli.AddOption("-time", HelpViewerIndexerStrings.CommandLineArgTime, false, 0, false, true);
			cli.AddOption("-language", HelpViewerIndexerStrings.CommandLineArgLanguage, false, 1, false, true);
			cli.AddOption("-quiet", HelpViewerIndexerStrings.CommandLineArgQuiet, false, 0);

			// When parsing fails, Main exits before touching any directory.
			if (!cli.Parse())
				return;

			var timeEachOperation = cli.OptionExists("-time");
			var quiet = cli.OptionExists("-quiet");

			// The language is only consumed by the TOCModel in the BUILD case.
			var language = "en-us";

			if (cli.OptionExists("-language"))
				language = cli.GetOptionArg("-language");

			var stopWatch = new Stopwatch();

			// Timing starts here, so the reported elapsed time also covers the directory deletion
			// and creation below.
			if (timeEachOperation)
				stopWatch.Start();

			var inputDirectories = cli.GetOptionArgs("-inputDir");
			// Every input directory is checked before any output work, and the first missing one
			// ends the run.
			foreach(var inputDirectory in inputDirectories)
			{
				if (!Directory.Exists(inputDirectory))
				{
					ShowMessage(string.Format(HelpViewerIndexerStrings.InputDirectoryDoesNotExist, inputDirectory), quiet);
					return;
				}
			}

			if (cli.OptionExists("-maxRamMB"))
			{
				var maximumAmountOfRamString = cli.GetOptionArg("-maxRamMB");

				// On a parse failure the run ends, so the 0 that TryParse writes into
				// maximumAmountRam is never used.
				if (!int.TryParse(maximumAmountOfRamString, out maximumAmountRam))
				{
					ShowMessage(string.Format(HelpViewerIndexerStrings.CouldNotParseIntForMaxRam, maximumAmountOfRamString), quiet);
					return;
				}
			}

			var outputDirectory = cli.GetOptionArg("-outputDir");

			if (cli.OptionExists("-removePreviousIndex") && Directory.Exists(outputDirectory))
			{
				try
				{

					ShowMessage(HelpViewerIndexerStrings.RemovingPreviousIndexDirectory, quiet);
					Directory.Delete(outputDirectory, true);
				}
				catch (Exception ex)
				{
					// This failure message is written even under -quiet because it bypasses
					// ShowMessage.
					Console.WriteLine(HelpViewerIndexerStrings.CouldNotRemovePreviousIndex, ex.Message);
					return;
				}
			}

			// Creating the directory here lets every operation below assume that the output
			// directory exists.
			if (!Directory.Exists(outputDirectory))
			{
				ShowMessage(string.Format(HelpViewerIndexerStrings.CreatingOutputDirectory, outputDirectory), quiet);
				Directory.CreateDirectory(outputDirectory);
			}

			var operation = cli.GetOptionArg("-operation");

			switch (operation)
			{
				case "BUILD":
					{
						if (inputDirectories.Count != 1)
						{
							ShowMessage(string.Format(HelpViewerIndexerStrings.BuildOnlySupportsOneInpurtDirectory), quiet);
							return;
						}

						ShowMessage(string.Format(HelpViewerIndexerStrings.BuildingLuceneIndexIn, outputDirectory), quiet);

						var index = new HelpViewerIndex(outputDirectory, 1000);

						index.ClearLuceneIndex();

						var tocModel = new TOCModel(inputDirectories[0], language, null);
						tocModel.BindTOCData(inputDirectories[0]);
						// The static flatToc field is assigned only in this case; the rest of this
						// case reads its own local values.
						flatToc = tocModel.FLATTENED_BINDINGS;

						ShowMessage(string.Format(HelpViewerIndexerStrings.CollectingHelpFilesFrom, inputDirectories[0]), quiet);
						var helpFiles = GetHelpFiles(flatToc);

						ShowMessage(string.Format(HelpViewerIndexerStrings.AddingHelpFilesToIndex), quiet);

						index.AddOrUpdateContent(helpFiles, maximumAmountRam);
						break;
					}

				case "SPELL":
					{

						if (inputDirectories.Count != 1)
						{
							ShowMessage(string.Format(HelpViewerIndexerStrings.SpellCheckIndexOnlySupportsOneInputDirectory), quiet);
							return;
						}

						ShowMessage(string.Format(HelpViewerIndexerStrings.BuildSpellCheckIndex, outputDirectory, inputDirectories[0]), quiet);

						var spellChecker = new SpellCheckerIndex(outputDirectory, LuceneVersion.LUCENE_30);
						// Reads the existing index in the input directory and builds the
						// spell-check data from its "ContentCI" field into outputDirectory.
						spellChecker.BuildSpellCheckForIndex(inputDirectories[0], "ContentCI", maximumAmountRam);

						break;
					}

				case "AUTO":
					{
						if (inputDirectories.Count != 1)
						{
							ShowMessage(string.Format(HelpViewerIndexerStrings.AutoCompleteIndexOnlySupportsOneInputDirectory), quiet);
							return;
						}

						ShowMessage(string.Format(HelpViewerIndexerStrings.BuildingAutoCompleteIndex, outputDirectory, inputDirectories[0]), quiet);

						var spellChecker = new AutoCompleteIndex(outputDirectory, LuceneVersion.LUCENE_30);
						spellChecker.BuildAutoCompleteForIndex(inputDirectories[0], "ContentCI", maximumAmountRam);

						break;
					}

				case "MERGE":
					{
						// MERGE has no single-directory check, so any number of -inputDir values
						// is merged into outputDirectory.
						ShowMessage(string.Format(HelpViewerIndexerStrings.MergingIndexes, string.Join(", ", inputDirectories), outputDirectory), quiet);

						var index = new HelpViewerIndex(outputDirectory, 1000);
						index.AddIndexes(inputDirectories, maximumAmountRam);

						break;
					}

				case "MERGE_FORMAT":
					{
						if (inputDirectories.Count != 1)
						{
							ShowMessage(string.Format(HelpViewerIndexerStrings.MergeFormatOnlySupportsOneInputDirectory), quiet);
							return;
						}

						string format = null;

                        // An exception from GetOptionArg, such as when -format was not given, is
                        // swallowed and leaves format null; the empty check below then reports the
                        // missing format.
                        try
                        {
                            format = cli.GetOptionArg("-format");
                        }
                        catch (Exception)
                        {

                        }

						if (string.IsNullOrEmpty(format))
						{
							ShowMessage(string.Format(HelpViewerIndexerStrings.FormatMustBeSpecified), quiet);
							return;
						}

						ShowMessage(string.Format(HelpViewerIndexerStrings.MergingIndexes, String.Format("{0}{1}{2}", inputDirectories[0], Path.DirectorySeparatorChar, format), outputDirectory), quiet);

						// format is a search pattern over the immediate subdirectories; for
						// example "LuceneIndex_*" selects every subdirectory whose name starts
						// with that prefix.
						var subIndexes = Directory.GetDirectories(inputDirectories[0], format);

						var index = new HelpViewerIndex(outputDirectory, 1000);
						index.AddIndexes(subIndexes, maximumAmountRam);

						break;
					}
				case "CUSTOM_HELP":
					{
						if (inputDirectories.Count != 1)
						{
							ShowMessage(string.Format(HelpViewerIndexerStrings.CustomHelpOnlySupportsOneInputDirectory), quiet);
							return;
						}
            
						var inputDirectory = inputDirectories[0];
						// basePath is the grandparent of the input directory: "/root/custom/help"
						// gives "/root". With a trailing separator, "/root/custom/help/", it gives
						// "/root/custom" instead.
						var basePath = Path.GetDirectoryName(Path.GetDirectoryName(inputDirectory));
						var tocDirectory = Path.Combine(basePath, "LuceneIndex");
						var spellCheckDirectory = Path.Combine(basePath, "SpellCheckerIndex");
						var autoCompleteDirectory = Path.Combine(basePath, "AutoCompleteIndex");
            
						ShowMessage(string.Format(HelpViewerIndexerStrings.BuildingLuceneIndexIn, outputDirectory), quiet);

						var index = new HelpViewerIndex(outputDirectory, 1000);

						index.ClearLuceneIndex();

					    // Unlike BUILD, the TOC here comes from TOCParser, and no language value
					    // is passed.
					    var tocBindings = TOCParser.GetFlattenedBindingsForDirectory(inputDirectory, null);

						ShowMessage(string.Format(HelpViewerIndexerStrings.CollectingHelpFilesFrom, inputDirectory), quiet);
						var helpFiles = GetHelpFiles(tocBindings);

						ShowMessage(string.Format(HelpViewerIndexerStrings.AddingHelpFilesToIndex), quiet);

						index.AddOrUpdateContent(helpFiles, maximumAmountRam);
						
						// Merging indexes in the directory for help viewer use
						ShowMessage(string.Format(HelpViewerIndexerStrings.MergingIndexes, string.Format("{0}{1}{2}", basePath, Path.DirectorySeparatorChar, "LuceneIndex_*"), tocDirectory), quiet);

						// The index just built in outputDirectory joins this merge only if it lies
						// directly under basePath with a "LuceneIndex_" name.
						var subIndexes = Directory.GetDirectories(basePath, "LuceneIndex_*");

						// index now points at the merged index in tocDirectory and is cleared
						// before the sub-indexes are added into it.
						index = new HelpViewerIndex(tocDirectory, 1000);
						index.ClearLuceneIndex();
						index.AddIndexes(subIndexes, maximumAmountRam);
            
						// Spell Check Index for Help Viewer
						ShowMessage(string.Format(HelpViewerIndexerStrings.BuildSpellCheckIndex, spellCheckDirectory, tocDirectory), quiet);

						// Any existing spell-check directory is removed before it is recreated
						// empty.
						if (Directory.Exists(spellCheckDirectory))
							Directory.Delete(spellCheckDirectory, true);
						Directory.CreateDirectory(spellCheckDirectory);

						var spellChecker = new SpellCheckerIndex(spellCheckDirectory, LuceneVersion.LUCENE_30);
						// The spell-check and auto-complete indexes are both derived from the
						// merged tocDirectory index, so they must run after the merge.
						spellChecker.BuildSpellCheckForIndex(tocDirectory, "ContentCI", maximumAmountRam);
            
						// Auto Complete Index
						ShowMessage(string.Format(HelpViewerIndexerStrings.BuildingAutoCompleteIndex, autoCompleteDirectory, tocDirectory), quiet);

						var auto = new AutoCompleteIndex(autoCompleteDirectory, LuceneVersion.LUCENE_30);
						auto.ClearLuceneIndex();
						auto.BuildAutoCompleteForIndex(tocDirectory, "ContentCI", maximumAmountRam);

						break;
					}
				default:
					// An unknown operation ends the run after the output directory has already
					// been created or removed.
					Console.WriteLine(HelpViewerIndexerStrings.InvalidOperationFlag, operation);
					return;
			}


			// The completion message and elapsed time appear only after a switch case ends with
			// break.
			ShowMessage(string.Format(HelpViewerIndexerStrings.IndexCompleted), quiet);

			if (timeEachOperation)
			{
				stopWatch.Stop();
				Console.WriteLine(stopWatch.Elapsed);
			}
		}

		/// <summary>
		/// Recursively turns TOC bindings into HelpFile objects. Children are searched even when
		/// their parent entry was skipped, and a missing file is reported and skipped without
		/// stopping the walk.
		/// </summary>
		static IEnumerable<HelpFile> GetHelpFiles(List<TreeViewBinding> tocList)
		{
			var returnHelpFiles = new List<HelpFile>();

			if (tocList != null)
			{
				foreach (var element in tocList)
				{
					if (element != null && element.FileLocation != null)
					{

						var location = element.FileLocation;
						var path = string.Empty;

						// "docs/help/a.html#sec2" becomes location "docs/help/a.html" with path
						// "sec2". A "#" at index 0 is not split, because the check requires a
						// position above 0.
						var poundLocation = element.FileLocation.LastIndexOf("#");
						if (poundLocation > 0)
						{
							path = location.Substring(poundLocation + 1);
							location = location.Remove(poundLocation);
						}

						// Duplicates are recognized by the full FileLocation, so "a.html#x" and
						// "a.html#y" are each indexed once.
						if (!processedFileList.Contains(element.FileLocation))
						{
							// Existence is tested on the location with the fragment removed.
							if (File.Exists(location))
							{
								var parsedContent = HelpFileParser.ParseHtmlContent(location, path);
								// GetFileData only searches tocList, which is the sibling list at
								// the current recursion level, so merging covers entries in that
								// list only.
								var fileData = GetFileData(element.FileLocation, tocList);

								// The PHYSICS, TOPICS and BOOKS slots of fileData hold the
								// lists merged from every TOC entry that points at this same
								// location.
								var helpFile = new HelpFile(GetRelativePath(element.FileLocation), element.Title, element.Chapter, parsedContent, element.TopicName, element.BookName, element.Breadcrumb, fileData[PHYSICS], fileData[TOPICS], fileData[BOOKS], element.LongTitle);

								helpFile.Videos = HelpFileParser.GetVideos(location, path);

								// With RelativePath "guide/intro.html", a video path "clip.mp4"
								// becomes "guide/clip.mp4". When RelativePath is empty, video
								// paths stay unchanged.
								var baseDirectory = string.IsNullOrEmpty(helpFile.RelativePath) ? string.Empty : (Path.GetDirectoryName(helpFile.RelativePath) ?? string.Empty);

								foreach (var video in helpFile.Videos)
								{
									video.RelativePath = Path.Combine(baseDirectory, video.RelativePath);
									video.BookName = helpFile.BookName;
									video.Breadcrumb = helpFile.Breadcrumb;
									video.Chapter = helpFile.Chapter;
									video.Physics = helpFile.Physics;
									video.TopicName = helpFile.TopicName;
								}

								returnHelpFiles.Add(helpFile);
								processedFileList.Add(element.FileLocation);
							}
							else
							{
								Console.WriteLine(HelpViewerIndexerStrings.FileWasReferencedButNotFound, element.FileLocation);
							}
						}

						// Children must be non-null, because Count is read for every element that
						// has a FileLocation.
						if (element.Children.Count > 0)
							returnHelpFiles.AddRange(GetHelpFiles(element.Children));

					}
				}
			}

			return returnHelpFiles;
		}

		/// <summary>
		/// Collects distinct values from every entry whose FileLocation equals filepath exactly,
		/// with the case and fragment counted. Null values can be kept as entries, and each entry's
		/// Physics list is flattened into one list.
		/// </summary>
		static private List<string>[] GetFileData(string filepath, List<TreeViewBinding> flatTocList)
		{
			var tocElements = flatTocList.Where(n => string.Equals(n.FileLocation, filepath)).ToList();

			var returnObject = new List<string>[6];
			returnObject[TITLE] = new List<string>();
			returnObject[PHYSICS] = new List<string>();
			returnObject[TOPICS] = new List<string>();
			returnObject[BOOKS] = new List<string>();
			returnObject[CHAPTER] = new List<string>();

			foreach (var element in tocElements)
			{
				//TITLE
				if (!returnObject[TITLE].Contains(element.LongTitle))
					returnObject[TITLE].Add(element.LongTitle);
                    
				//TOPICS
				if (!returnObject[TOPICS].Contains(element.TopicName))
					returnObject[TOPICS].Add(element.TopicName);
                    
				//BOOKS
				if (!returnObject[BOOKS].Contains(element.BookName))
					returnObject[BOOKS].Add(element.BookName);

                //CHAPTER
                if (!returnObject[CHAPTER].Contains(element.Chapter))
                    returnObject[CHAPTER].Add(element.Chapter);

				//PHYSICS
				if (element.Physics != null)
				{
					foreach (var entry in element.Physics)
					{
						if (!returnObject[PHYSICS].Contains(entry))
							returnObject[PHYSICS].Add(entry);
					}
				}

			}

			return returnObject;


		}

		/// <summary>
		/// Gives the part after the last "/help/" once backslashes are normalized:
		/// "C:\docs\help\guide\a.html" gives "guide/a.html". A path with no "/help/" gives an empty
		/// string, and any "#fragment" is kept.
		/// </summary>
		private static string GetRelativePath(string fileLocation)
		{
			fileLocation = fileLocation.Replace("\\", "/");

			var relativePath = string.Empty;

			if (fileLocation.Contains("/help/"))
			{
				relativePath = fileLocation.Substring(fileLocation.LastIndexOf(@"/help/", StringComparison.Ordinal) + "/help/".Length);
			}

			return relativePath;
		}

		/// <summary>
		/// Only messages routed through here respect -quiet; direct Console.WriteLine calls
		/// elsewhere always print.
		/// </summary>
		private static void ShowMessage(string message, bool quiet)
		{
			if (quiet)
				return;

			Console.WriteLine(message);
		}
	}
}
