/*
 * A dialog for managing annotations, shown as a tree with a "current" top node and an optional
 * "imported" top node, each holding one node per page binding with annotation leaves beneath it.
 * The constructor builds the layout and loads the given dictionary under the current node. Import
 * reads a file through AnnotationManipulator and rebuilds the imported node from the earlier
 * imports plus the new entries. Leaf highlights are toggled by double-click, buttons and menu
 * items, and a counter kept by each leaf's HighlightChanged handler enables Export and Delete. The
 * Annotations property and export read the tree back into the same dictionary shape through
 * GetAnnotations.
 */
namespace NewGenViewerMVC.Controls
{
    using Melmedex.UI.Toolkit;
    using Melmedex.UI.Toolkit.Drawing;
    using HelpViewer.Lib;
    using HelpViewer.ToolkitExtensions;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using EventArgs = Melmedex.UI.Toolkit.EventArgs;

    public class ManageAnnotationsDialog : Dialog
    {
        /// <summary>
        /// Placed in the body's detail cell only while an annotation leaf is selected; its
        /// TextChanged edits are written back into that leaf and its Annotation.
        /// </summary>
        private AnnotationDetailPanel pnlAnnotationDetails;
        /// <summary>
        /// Placeholder that fills the same detail cell whenever no annotation leaf is selected.
        /// </summary>
        private Label lblNoDetails;
        /// <summary>
        /// Import sets this to a warning when the file had invalid context and clears it otherwise.
        /// </summary>
        private Label lblAlertMessage;
        /// <summary>
        /// Two-row body: a label row, then the tree in column 0 and, in column 1, either the detail
        /// panel or the placeholder.
        /// </summary>
        private TableLayoutPanel pnlBody;
        private TreeView treeView;
        private Button btnExport;
        private Button btnDelete;
        /// <summary>
        /// Passed to AnnotationManipulator during import and used there to find the introduction
        /// page binding.
        /// </summary>
        private ITOCLookupObject tocLookup;
        private ManageAnnotationTreeNode currentAnnotationsNode;
        /// <summary>
        /// Created with the dialog but added to the tree only by the first confirmed import.
        /// </summary>
        private ManageAnnotationTreeNode importedAnnotationsNode;
        
        /// <summary>
        /// The executable's folder with a trailing separator, so a file name can be appended
        /// directly, as the icon path does.
        /// </summary>
        private string GraphicsPath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath)
                    + Path.DirectorySeparatorChar + "Graphics" + Path.DirectorySeparatorChar;

        /// <summary>
        /// These menu items are built once and reused by every context menu that treeView_MouseUp
        /// creates.
        /// </summary>
        private MenuItem expandNode = new MenuItem(HelpViewerControlStrings.Expand);
        private MenuItem collapseNode = new MenuItem(HelpViewerControlStrings.Collapse);
        private MenuItem copyPageLocation = new MenuItem(HelpViewerControlStrings.CopyPageLocation);
        private MenuItem copyURLLocation = new MenuItem(HelpViewerControlStrings.CopyURLLocation);
        private MenuItem selectNode = new MenuItem(HelpViewerControlStrings.Select);
        private MenuItem unselectNode = new MenuItem(HelpViewerControlStrings.Unselect);
        private MenuItem expandAll = new MenuItem(HelpViewerControlStrings.ExpandAll);
        private MenuItem collapseAll = new MenuItem(HelpViewerControlStrings.CollapseAll);
        private MenuItem selectAll = new MenuItem(HelpViewerControlStrings.SelectAll);
        private MenuItem unselectAll = new MenuItem(HelpViewerControlStrings.UnselectAll);

        /// <summary>
        /// Number of highlighted leaves, raised and lowered by each leaf's HighlightChanged
        /// handler; Export and Delete are enabled only while it is above zero.
        /// </summary>
        private int highlightedNodeCount = 0;
        /// <summary>
        /// The node under the pointer at the last mouse-up, or null over empty space; the
        /// context-menu handlers act on it.
        /// </summary>
        private TreeNode selectedNode;

        /// <summary>
        /// Raised by Export with the highlighted annotations and the chosen file path; when no
        /// handler is attached, Export does nothing.
        /// </summary>
        public event OnExportAnnotations ExportAnnotations;
        /// <summary>
        /// The stored Annotation objects keep their text and quote HTML-encoded, as the page script
        /// stores them; an edited text is encoded when it is set.
        /// </summary>
        public Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> Annotations { get => GetAnnotations(false, true, true, false); }

        public ManageAnnotationsDialog(Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations, ITOCLookupObject lookup)
        {
            tocLookup = lookup;
            Text = HelpViewerControlStrings.ManageAnnotations;
            // Loaded from the Graphics folder beside the executable.
            Icon = new Icon(GraphicsPath + "MELMEDEX_HELP.png");

            // Controls are placed by row first, then column: alert and header buttons at the top,
            // the body in the fill row, then the instruction label and the footer buttons.
            TableLayoutPanel layout = new TableLayoutPanel();
            layout.CellPadding = new Padding(5, 5, 5, 5);
            layout.Columns.Add(TableLayoutSizeType.Fill, 100);
            layout.Rows.Add(TableLayoutSizeType.Autosize, 0); // Header
            layout.Rows.Add(TableLayoutSizeType.Autosize, 1); // Columns
            layout.Rows.Add(TableLayoutSizeType.Fill, 100); // annotationsTreeview
            layout.Rows.Add(TableLayoutSizeType.Autosize, 3); // Column header
            layout.Rows.Add(TableLayoutSizeType.Autosize, 4); // Footer

            lblAlertMessage = new Label();
            lblAlertMessage.Font = new Font(lblAlertMessage.Font.FamilyName, lblAlertMessage.Font.PointSize, FontStyle.Bold);
            layout.Controls.Add(lblAlertMessage, 0, 0, 1, 2);

            layout.Controls.Add(GenerateHeaderButtons(), 1, 0, 1, 2);

            pnlAnnotationDetails = new AnnotationDetailPanel();
            pnlAnnotationDetails.TextChanged += pnlAnnotationDetails_TextChanged;
            lblNoDetails = new Label(HelpViewerControlStrings.SelectAnAnnotationToViewDetails);

            // Double-click expansion is turned off so that ItemDoubleClicked can toggle highlights
            // instead.
            treeView = new TreeView
            {
                ExpandNodeOnDoubleClickEnabled = false,
                IsScrollable = true
            };

            pnlBody = new TableLayoutPanel();
            pnlBody.Rows.Add(TableLayoutSizeType.Autosize, 0); //annotationsLabel
            pnlBody.Rows.Add(TableLayoutSizeType.Fill, 100); //treeView, annotationDetails
            pnlBody.Columns.Add(TableLayoutSizeType.Fill, 25); 
            pnlBody.Columns.Add(TableLayoutSizeType.Fill, 70);

            pnlBody.Controls.Add(new Label(HelpViewerControlStrings.Annotations), 0, 0, 1, 2);
            pnlBody.Controls.Add(treeView, 1, 0);
            pnlBody.Controls.Add(lblNoDetails, 1, 1);

            layout.Controls.Add(pnlBody, 2, 0);
            Label dblClickInstructions = new Label(HelpViewerControlStrings.DoubleClickToSelect);
            layout.Controls.Add(dblClickInstructions, 3, 0, 1, 2);

            // The footer is built before any annotation is loaded, so btnExport and btnDelete
            // already exist when a leaf's HighlightChanged handler first runs.
            layout.Controls.Add(GenerateFooterButtons(), 4, 0, 1, 2);

            currentAnnotationsNode = new ManageAnnotationTreeNode(treeView, HelpViewerControlStrings.CurrentAnnotations);
            importedAnnotationsNode = new ManageAnnotationTreeNode(treeView, HelpViewerControlStrings.ImportedAnnotations);
            // Only the current node goes into the tree here; btnImport_Click inserts the imported
            // node above it later.
            treeView.Nodes.Add(currentAnnotationsNode);
            LoadAnnotations(annotations, currentAnnotationsNode, false);

            treeView.SelectionChanged += treeView_SelectionChanged;
            treeView.ItemDoubleClicked += treeView_ItemDoubleClicked;
            treeView.MouseUp += treeView_MouseUp;
            // The context-menu Select All and Unselect All items share their handlers with the
            // header buttons.
            selectAll.Clicked += btnSelectAll_Click;
            unselectAll.Clicked += btnUnselectAll_Click;
            expandAll.Clicked += expandAll_Clicked;
            collapseAll.Clicked += collapseAll_Clicked;
            expandNode.Clicked += expandNode_Clicked;
            collapseNode.Clicked += collapseNode_Clicked;
            copyPageLocation.Clicked += copyPageLocation_Clicked;
            selectNode.Clicked += select_Clicked;
            unselectNode.Clicked += unselect_Clicked;

            Controls.Add(layout);
            // The initial size is the layout's preferred size plus 400 by 200, and it is also the
            // minimum, so the dialog cannot shrink below where it opens.
            Size = new Size(layout.PreferredSize.Width+400, layout.PreferredSize.Height+200);
            MinimumSize = Size;
        }

        /// <summary>
        /// Pages are sorted by LongTitle with the introduction page moved first, and each entry
        /// becomes a leaf numbered by its position in its page's list. For example, titles "B", "A"
        /// and "Intro" (for introduction.html) come out as Intro, A, B.
        /// </summary>
        private void LoadAnnotations(Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations, TreeNode topNode, bool ansysDocNodeFirst = false)
        {
            List<PageBinding> bindingsOrdered = annotations.Keys.OrderBy(key => key.LongTitle).ToList();

            PageBinding introBinding = bindingsOrdered.FirstOrDefault(b => b.PageLocation == "introduction.html");
            if (introBinding != null)
            {
                bindingsOrdered.Remove(introBinding);
                bindingsOrdered.Insert(0, introBinding);
            }

            foreach (PageBinding binding in bindingsOrdered)
            {
                List<KeyValuePair<string, Annotation>> annotationsForBinding = annotations[binding];

                ManageAnnotationTreeNode bindingNode = new ManageAnnotationTreeNode(treeView);
                bindingNode.Text = binding.LongTitle;
                bindingNode.PageBinding = binding;
                int i = 0;
                foreach (KeyValuePair<string, Annotation> kvp in annotationsForBinding)
                {
                    // The display text is the HTML-decoded key, so the leaf holds plain text while
                    // the Annotation object keeps its encoded form.
                    AnnotationTreeNode newNode = new AnnotationTreeNode(i, HtmlGenerator.DecodeHtml(kvp.Key), treeView) { PageBinding = binding };
                    // Keeps highlightedNodeCount in step: highlighting two leaves gives 2,
                    // unhighlighting one gives 1 and leaves both buttons enabled, and reaching 0
                    // disables them.
                    newNode.HighlightChanged += (sender, highlighted) =>
                    {
                        if (highlighted)
                        {
                            highlightedNodeCount++;
                        }
                        else
                        {
                            highlightedNodeCount--;
                        }
                        btnExport.Enabled = highlightedNodeCount > 0;
                        btnDelete.Enabled = highlightedNodeCount > 0;
                    };

                    // Entries created by import for pages that could not be found carry a null
                    // Annotation, so their leaves have text but no quoted passage.
                    if (kvp.Value != null)
                    {
                        newNode.AnnotatedText = HtmlGenerator.DecodeHtml(kvp.Value.quote);
                        newNode.AnnotationObject = kvp.Value;
                    }
                    bindingNode.Nodes.Add(newNode);
                    i++;
                }

                topNode.Nodes.Add(bindingNode);
            }
            // Only the top node is expanded, so the page nodes appear collapsed.
            topNode.Expand();
        }

        /// <summary>
        /// Updates the first selected node, which the selection handler shows details for only when
        /// it is a leaf. A trailing "*" marks the leaf as edited: with original "abc", typing
        /// "abcd" adds the marker, and typing "abc" again removes it.
        /// </summary>
        private void pnlAnnotationDetails_TextChanged(object sender, string annotationText)
        {
            if (treeView.SelectedNodes.Any())
            {
                AnnotationTreeNode selectedNode = treeView.SelectedNodes[0] as AnnotationTreeNode;
                selectedNode.CurrentText = annotationText;
                if (selectedNode.AnnotationObject != null)
                {
                    // The Annotation keeps its text HTML-encoded, so the edit is encoded on the
                    // way in.
                    selectedNode.AnnotationObject.text = HtmlGenerator.EncodeHtml(annotationText);
                }
                // The unmarking test compares the text exactly, while the marking test below
                // ignores CRLF against LF differences, so a change only in line endings neither
                // adds nor removes the marker.
                if (selectedNode.CurrentText == selectedNode.OriginalText && selectedNode.Modified)
                {
                    selectedNode.Modified = false;
                    selectedNode.Text = selectedNode.Text.Substring(0, selectedNode.Text.Length - 1);
                }
                else if (selectedNode.CurrentText.Replace("\r\n", "\n") != selectedNode.OriginalText.Replace("\r\n", "\n") && !selectedNode.Modified)
                {
                    selectedNode.Modified = true;
                    selectedNode.Text = selectedNode.Text + "*";
                }
            }
        }

        /// <summary>
        /// A fill column pushes the two buttons to the right-hand edge of the header row.
        /// </summary>
        private TableLayoutPanel GenerateHeaderButtons()
        {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Columns.Add(TableLayoutSizeType.Fill, 100);
            panel.Columns.Add(TableLayoutSizeType.Autosize, 1);
            panel.Columns.Add(TableLayoutSizeType.Autosize, 2);
            
            Button btnSelectAll = new Button(HelpViewerControlStrings.SelectAll);
            btnSelectAll.Click += btnSelectAll_Click;
            panel.Controls.Add(btnSelectAll, 0, 1);

            Button btnUnselectAll = new Button(HelpViewerControlStrings.UnselectAll);
            btnUnselectAll.Click += btnUnselectAll_Click;
            panel.Controls.Add(btnUnselectAll, 0, 2);

            return panel;
        }

        /// <summary>
        /// Import, Export and Delete sit on the left, the fill column at index 3 is an empty
        /// spacer, and Apply and Cancel sit on the right.
        /// </summary>
        private TableLayoutPanel GenerateFooterButtons()
        {
            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Columns.Add(TableLayoutSizeType.Autosize, 0);
            panel.Columns.Add(TableLayoutSizeType.Autosize, 1);
            panel.Columns.Add(TableLayoutSizeType.Autosize, 2);
            panel.Columns.Add(TableLayoutSizeType.Fill, 100);
            panel.Columns.Add(TableLayoutSizeType.Autosize, 4);
            panel.Columns.Add(TableLayoutSizeType.Autosize, 5);
            panel.Rows.Add(TableLayoutSizeType.Autosize, 0);

            Button btnImport = new Button(HelpViewerControlStrings.Import);
            panel.Controls.Add(btnImport, 0, 0);
            btnImport.Click += btnImport_Click;

            // Export and Delete start disabled and are enabled by the highlight counter once a
            // leaf is highlighted.
            btnExport = new Button(HelpViewerControlStrings.Export)
            {
                Enabled = false
            };
            panel.Controls.Add(btnExport, 0, 1);
            btnExport.Click += btnExport_Click;

            btnDelete = new Button(HelpViewerControlStrings.Delete)
            {
                Enabled = false
            };
            panel.Controls.Add(btnDelete, 0, 2);
            btnDelete.Click += btnDelete_Click;

            Button btnApply = new Button(HelpViewerControlStrings.Apply);
            panel.Controls.Add(btnApply, 0, 4);
            // Apply is wired to btnSave_Click, which closes the dialog with OK.
            btnApply.Click += btnSave_Click;

            Button btnCancel = new Button(HelpViewerControlStrings.Cancel);
            panel.Controls.Add(btnCancel, 0, 5);
            btnCancel.Click += btnCancel_Click;
            
            return panel;
        }

        // pageBindingDictionary Key is the page binding. 
        // KeyValuePair is targetNode Display Text -> Annotation object
        private Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> GetAnnotations(bool onlySelected = false, bool includeCurrent = true, bool includeImported = true, bool encode = false)
        {
            Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> pageBindingDictionary = new Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>>();
            List<TreeNode> topNodes = new List<TreeNode>();
            // The flags choose which top nodes are walked. An imported node that was never filled
            // has no children and adds nothing.
            if (includeCurrent)
            {
                topNodes.Add(currentAnnotationsNode);
            }

            if (includeImported)
            {
                topNodes.Add(importedAnnotationsNode);
            }

            foreach (TreeNode topNode in topNodes)
            {
                foreach (ManageAnnotationTreeNode pageNode in topNode.Nodes)
                {
                    foreach (AnnotationTreeNode annotationNode in pageNode.Nodes)
                    {
                        // With onlySelected set, only highlighted leaves are collected, and pages
                        // with none are left out of the result entirely.
                        if (onlySelected == false || annotationNode.Highlighted)
                        {
                            // The key is checked through the leaf's binding but filled through its
                            // page node's binding; LoadAnnotations gives both the same binding, so
                            // the list exists.
                            if (!pageBindingDictionary.ContainsKey(annotationNode.PageBinding))
                            {
                                pageBindingDictionary.Add(annotationNode.PageBinding, new List<KeyValuePair<string, Annotation>>());
                            }

                            Annotation annotationObj = annotationNode.AnnotationObject;
                            // The key is the edited text, not the text the leaf was loaded with.
                            string text = annotationNode.CurrentText;
                            
                            // With encode set, the Annotation's text and quote are encoded in
                            // place on the object the leaf also holds, and the key becomes that
                            // encoded text; every call in this class passes false.
                            if (encode && annotationObj != null)
                            {
                                annotationObj.text = HtmlGenerator.EncodeHtml(annotationObj.text);
                                annotationObj.quote = HtmlGenerator.EncodeHtml(annotationObj.quote);
                                text = annotationObj.text;
                            }

                            pageBindingDictionary[pageNode.PageBinding].Add(new KeyValuePair<string, Annotation>(text, annotationObj));
                        }
                    }
                }
            }

            return pageBindingDictionary;
        }

        /// <summary>
        /// Depth-first: the node is expanded before each of its children in turn.
        /// </summary>
        private void ExpandRecursively(TreeNode node)
        {
            node.Expand();
            foreach (TreeNode child in node.Nodes)
            {
                ExpandRecursively(child);
            }
        }

        /// <summary>
        /// Depth-first: the node is collapsed before each of its children in turn.
        /// </summary>
        private void CollapseRecursively(TreeNode node)
        {
            node.Collapse();
            foreach (TreeNode child in node.Nodes)
            {
                CollapseRecursively(child);
            }
        }

        private void treeView_MouseUp(object sender, MouseEventArgs args)
        {
            // Recorded on every button release, so the menu handlers act on the node under the
            // last click.
            selectedNode = treeView.GetNodeAtPoint(args.Location);

            if (args.Button == MouseButton.Right)
            {
                // A new menu is built on each right-click. Over empty space it holds only Expand
                // All, Collapse All, a separator, Select All and Unselect All.
                ContextMenu menu = new ContextMenu();

                // Only page and leaf nodes have a parent, so Copy Page Location is never offered
                // on a top node.
                if (selectedNode != null && selectedNode.Parent != null)
                {
                    menu.Items.Add(copyPageLocation);
                    menu.Items.Add(new MenuSeparator());
                }

                if (selectedNode != null)
                {
                    menu.Items.Add(expandNode);
                }

                menu.Items.Add(expandAll);
                
                if (selectedNode != null)
                {
                    menu.Items.Add(collapseNode);
                }

                menu.Items.Add(collapseAll);
                menu.Items.Add(new MenuSeparator());

                if (selectedNode != null)
                {
                    menu.Items.Add(selectNode);
                }

                menu.Items.Add(selectAll);

                if (selectedNode != null)
                {
                    menu.Items.Add(unselectNode);
                }

                menu.Items.Add(unselectAll);

                menu.Show(args.GlobalLocation);
            }
        }

        /// <summary>
        /// The new state is the opposite of the clicked node's own flag. On a page or top node,
        /// every leaf beneath it is set to that state, whatever each leaf held before.
        /// </summary>
        private void treeView_ItemDoubleClicked(object sender, TreeViewItemDoubleClickedEventArgs args)
        {
            if (args.SelectedNode is ManageAnnotationTreeNode node)
            {
                bool newHighlightStatus = !node.Highlighted;
                ChangeLeafHighlight(node, newHighlightStatus);
            }
        }

        /// <summary>
        /// Recurses down to the leaves and sets only them; page and top nodes keep their own flags
        /// unchanged.
        /// </summary>
        private void ChangeLeafHighlight(ManageAnnotationTreeNode node, bool newHighlightStatus)
        {
            if (node.Nodes.Any())
            {
                foreach (ManageAnnotationTreeNode child in node.Nodes)
                {
                    ChangeLeafHighlight(child, newHighlightStatus);
                }
            }
            else
            {
                node.Highlighted = newHighlightStatus;
            }
        }

        private void treeView_SelectionChanged(object sender, TreeViewSelectionChangedEventArgs args)
        {
            // The dialog is disabled under a wait cursor while the detail cell is swapped, and
            // layout is suspended so the change lands in one pass.
            Cursor.Current = Cursors.Wait;
            Enabled = false;

            pnlBody.SuspendLayout();
            AnnotationTreeNode selectedNode = null;
            if (args.SelectedNodes.Any())
            {
                selectedNode = args.SelectedNodes[0] as AnnotationTreeNode;
            }

            if (selectedNode != null)
            {
                pnlBody.Controls.Add(pnlAnnotationDetails, 1, 1);
                // Passing CurrentText makes an edit made earlier reappear when its leaf is
                // selected again.
                pnlAnnotationDetails.SetDetails(selectedNode.PageBinding, selectedNode.CurrentText, selectedNode.AnnotatedText);
            }
            else
            {
                pnlBody.Controls.Add(lblNoDetails, 1, 1);
            }

            pnlBody.ResumeLayout();

            Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The whole merge runs only after the file dialog returns OK; any exception during reading
        /// or merging is reported in an error box and the tree is left as it was.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs args)
        {
            ImportAnnotationsDialog annotationsDialog = new ImportAnnotationsDialog();
            
            if (annotationsDialog.ShowDialog(FindParentWindow()) == DialogResult.OK)
            {
                // The imported node is inserted at the top the first time an import is confirmed,
                // and again if Delete has removed it.
                if (!treeView.Nodes.Contains(importedAnnotationsNode))
                {
                    treeView.Nodes.Insert(0, importedAnnotationsNode);
                }

                string xmlFile = annotationsDialog.AnnotationFile;
                // Arguments false, false mean all leaves from the imported node only, so a second
                // import is added to the first rather than replacing it.
                Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> allAnnotations = GetAnnotations(false, false);
                try
                {
                    Cursor.Current = Cursors.Wait;
                    Enabled = false;
                    Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> newAnnotationsDict;
                    Dictionary<string, List<KeyValuePair<string, Annotation>>> invalidAnnotations;
                    bool invalidContext;
                    AnnotationManipulator.GetAnnotations(xmlFile, tocLookup, out invalidAnnotations, out newAnnotationsDict, out invalidContext);

                    // An empty result warns and returns from inside the try block, which skips the
                    // restore at the end, so the enabled state and cursor are reset here.
                    if (!invalidAnnotations.Any() && !newAnnotationsDict.Any())
                    {
                        MessageBox.Show(FindParentWindow(), HelpViewerControlStrings.NoAnnotationsFoundInFile, HelpViewerControlStrings.NoAnnotations, MessageBoxType.Warning, MessageBoxButtons.OK);
                        Enabled = true;
                        Cursor.Current = Cursors.Default;
                        return;
                    }

                    DialogResult result = DialogResult.No;
                    // The dialog is re-enabled while the question box is open and disabled again
                    // afterwards; the count shown is the number of groups, not the number of
                    // entries.
                    if (invalidAnnotations.Any())
                    {
                        Enabled = true;
                        Cursor.Current = Cursors.Default;
                        result = MessageBox.Show(FindParentWindow(), string.Format(HelpViewerControlStrings.NoPageFoundAddToIntro, invalidAnnotations.Count), HelpViewerControlStrings.ImportAnnotations, MessageBoxType.Question, MessageBoxButtons.YesNo);
                        Cursor.Current = Cursors.Wait;
                        Enabled = false;
                    }
                    
                    // Yes moves the entries for pages that were not found onto the introduction
                    // page; No leaves them out of the merge.
                    if (result == DialogResult.Yes)
                    {
                        PageBinding intro = tocLookup.FindBindingByFileName("introduction.html").FirstOrDefault();
                        if (!newAnnotationsDict.ContainsKey(intro))
                        {
                            newAnnotationsDict.Add(intro, new List<KeyValuePair<string, Annotation>>());
                        }

                        foreach (KeyValuePair<string, List<KeyValuePair<string, Annotation>>> kvp in invalidAnnotations)
                        {
                            for (int i = 0; i < kvp.Value.Count; i++)
                            {
                                // Each entry's key gets two newlines and its group key appended,
                                // and its Annotation is set to null, so the leaf keeps this text
                                // but has no quote. For example, "note" in group "X" becomes
                                // "note\n\nX".
                                kvp.Value[i] = new KeyValuePair<string, Annotation>(kvp.Value[i].Key + "\n\n" + kvp.Key, null);
                            }

                            newAnnotationsDict[intro].AddRange(kvp.Value);
                        }
                    }

                    if (invalidContext)
                    {
                        lblAlertMessage.Text = HelpViewerControlStrings.InvalidContextFound;
                    }
                    else
                    {
                        lblAlertMessage.Text = "";
                    }

                    // Merge'em
                    foreach (KeyValuePair<PageBinding, List<KeyValuePair<string, Annotation>>> keyValPair in newAnnotationsDict)
                    {
                        if (allAnnotations.ContainsKey(keyValPair.Key))
                        {
                            allAnnotations[keyValPair.Key].AddRange(keyValPair.Value);
                        }
                        else
                        {
                            allAnnotations.Add(keyValPair.Key, keyValPair.Value);
                        }
                    }

                    // The imported node is rebuilt from the merged dictionary, so its leaves are
                    // new nodes.
                    importedAnnotationsNode.Nodes.Clear();
                    LoadAnnotations(allAnnotations, importedAnnotationsNode, true);                    
                }
                catch (Exception)
                {
                    MessageBox.Show(FindParentWindow(), HelpViewerControlStrings.ImportError, HelpViewerControlStrings.ImportErrorCaption, MessageBoxType.Error, MessageBoxButtons.OK);
                }
            }

            // Reached after Cancel, after a successful merge and after an error, restoring the
            // dialog from any wait state.
            Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        private void btnExport_Click(object sender, EventArgs args)
        {
            if (ExportAnnotations != null)
            {
                // Only highlighted leaves from both top nodes are collected, without encoding.
                Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotationsToExport = GetAnnotations(true, true, true, false);
                if (!annotationsToExport.Any())
                {
                    MessageBox.Show(this, HelpViewerControlStrings.NoAnnotationsSelectedMessage, HelpViewerControlStrings.NoAnnotationsSelected, MessageBoxType.Warning, MessageBoxButtons.OK);
                    return;
                }
                
                string exportFile;
                int nameIndex;
                // The save dialog suggests "annotations.xml"; anything other than OK stops the
                // export without raising the event.
                if (FileDialog.ShowFileDialog(this, true, null, null, 0, out exportFile, out nameIndex, HelpViewerControlStrings.ExportAnnotationDialogTitle, "annotations.xml", true) != DialogResult.OK)
                {
                    return;
                }

                ExportAnnotations(annotationsToExport, exportFile);
            }
        }

        /// <summary>
        /// Each child list is copied with ToArray before the loop, so nodes can be removed while it
        /// runs. Highlighted leaves are removed first, then pages left empty, then top nodes left
        /// empty.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs args)
        {
            foreach (ManageAnnotationTreeNode topNode in treeView.Nodes.ToArray())
            {
                foreach (ManageAnnotationTreeNode bindingNode in topNode.Nodes.ToArray())
                {
                    foreach (ManageAnnotationTreeNode highConNode in bindingNode.Nodes.ToArray())
                    {
                        if (highConNode.Highlighted)
                        {
                            bindingNode.Nodes.Remove(highConNode);
                        }
                    }

                    if (!bindingNode.Nodes.Any())
                    {
                        topNode.Nodes.Remove(bindingNode);
                    }
                }

                // A top node removed here is still held in its field; import puts the imported
                // node back when needed.
                if (!topNode.Nodes.Any())
                {
                    treeView.Nodes.Remove(topNode);
                }
            }

            // Every highlighted leaf is gone by this point, so the counter and both buttons are
            // reset directly.
            highlightedNodeCount = 0;
            btnDelete.Enabled = false;
            btnExport.Enabled = false;
        }

        /// <summary>
        /// The caller reads the Annotations property after an OK result to pick up the edits and
        /// deletions.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs args)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs args)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Clears the flag on every leaf at the third level under each top node; page and top nodes
        /// keep their own flags.
        /// </summary>
        private void btnUnselectAll_Click(object sender, EventArgs args)
        {
            foreach (ManageAnnotationTreeNode topNode in treeView.Nodes)
            {
                foreach (ManageAnnotationTreeNode bindingNode in topNode.Nodes)
                {
                    foreach (ManageAnnotationTreeNode highConNode in bindingNode.Nodes)
                    {
                        highConNode.Highlighted = false;
                    }
                }
            }

            highlightedNodeCount = 0;
            btnDelete.Enabled = false;
            btnExport.Enabled = false;
        }

        /// <summary>
        /// Sets every leaf under each top node and enables both buttons directly.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs args)
        {
            foreach (ManageAnnotationTreeNode topNode in treeView.Nodes)
            {
                foreach (ManageAnnotationTreeNode bindingNode in topNode.Nodes)
                {
                    foreach (ManageAnnotationTreeNode highConNode in bindingNode.Nodes)
                    {
                        highConNode.Highlighted = true;
                    }
                }
            }

            btnDelete.Enabled = true;
            btnExport.Enabled = true;
        }

        /// <summary>
        /// Puts the PageLocation of the node under the pointer on the clipboard as plain text; a
        /// node without a binding copies nothing.
        /// </summary>
        private void copyPageLocation_Clicked(object sender, MenuItemClickEventArgs args)
        {
            if (selectedNode is ManageAnnotationTreeNode)
            {
                ManageAnnotationTreeNode node = selectedNode as ManageAnnotationTreeNode;

                if (node == null || node.PageBinding == null)
                {
                    return;
                }

                string data = node.PageBinding.PageLocation;
                DataObject dataObject = new DataObject();
                dataObject.SetText(data);
                Clipboard.SetDataObject(dataObject);
            }
        }

        private void collapseNode_Clicked(object sender, MenuItemClickEventArgs args)
        {
            // selectedNode is not null here, because this item is added to the menu only when the
            // pointer was over a node.
            CollapseRecursively(selectedNode);
        }

        private void expandNode_Clicked(object sender, MenuItemClickEventArgs args)
        {
            ExpandRecursively(selectedNode);
        }

        private void collapseAll_Clicked(object sender, MenuItemClickEventArgs args)
        {
            // Each top node is collapsed together with everything beneath it.
            foreach (TreeNode node in treeView.Nodes)
            {
                CollapseRecursively(node);
            }
        }

        private void expandAll_Clicked(object sender, MenuItemClickEventArgs args)
        {
            foreach (TreeNode node in treeView.Nodes)
            {
                ExpandRecursively(node);
            }
        }

        private void unselect_Clicked(object sender, MenuItemClickEventArgs args)
        {
            // Clears the clicked node and up to two levels below it. From a top node this reaches
            // the leaves as grandchildren, from a page node it reaches them as children, and on a
            // leaf it clears only that leaf.
            if (selectedNode is ManageAnnotationTreeNode node)
            {
                node.Highlighted = false;
                foreach (TreeNode childNode in node.Nodes)
                {
                    if (childNode is ManageAnnotationTreeNode)
                    {
                        (childNode as ManageAnnotationTreeNode).Highlighted = node.Highlighted;
                        foreach (TreeNode grandChild in childNode.Nodes)
                        {
                            (grandChild as ManageAnnotationTreeNode).Highlighted = (childNode as ManageAnnotationTreeNode).Highlighted;
                        }
                    }
                }
            }
        }

        private void select_Clicked(object sender, MenuItemClickEventArgs args)
        {
            // Mirrors unselect_Clicked, setting the node and up to two levels below it to
            // highlighted.
            if (selectedNode is ManageAnnotationTreeNode node)
            {
                node.Highlighted = true;
                foreach (TreeNode childNode in node.Nodes)
                {
                    if (childNode is ManageAnnotationTreeNode manageChild)
                    {
                        manageChild.Highlighted = node.Highlighted;
                        foreach (TreeNode grandChild in childNode.Nodes)
                        {
                            (grandChild as ManageAnnotationTreeNode).Highlighted = manageChild.Highlighted;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Signature that ExportAnnotations handlers must match: the selected annotations grouped
        /// by page, and the chosen file path.
        /// </summary>
        public delegate void OnExportAnnotations(Dictionary<PageBinding, List<KeyValuePair<string, Annotation>>> annotations, string exportFile);
    }
}
