/*
 * Lets the user create or edit a survey project: the window checks the name and floor plan path,
 * then passes the project to a view model that stores it. SetProject must run before saving or
 * uploading, because it supplies both the project and the floor plan path it was opened with.
 * Saving either inserts a new record or updates an existing one.
 */
using log4net;
using MahApps.Metro.Controls;
using WiFiScanner.Classes.Base;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WiFiScanner.SurveyTab
{
    class CreateProjectVM : ViewModelBase
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CreateProjectWindow));

        private ProjectModel _Project;

        /// <summary>
        /// Floor plan path as it was when SetProject loaded the project; at save time it is
        /// compared with the current path to detect a new image.
        /// </summary>
        public String currentFloorPlanImage { get; set; }

        public ProjectModel Project { get => _Project; set => Set(ref _Project, value); }

        public void SaveProject()
        {
            // An Id of -1 marks a project not yet stored; such a project is converted, inserted
            // and handed to the survey tab's project list.
            if (_Project.Id == -1) { // new one
                logger.Debug("Creating new project...");
                Project.imgToByteArray();
                SurveyDBHelper.Instance.CreateProject(Project);
                //add to project list
                SurveyTabViewModel.Instance.NewProjectCreated(Project);
            } else { //update existing project
                // For example, loaded with a.png and changed to b.png, the paths differ and the
                // image bytes are rebuilt; an unchanged path skips that conversion.
                if (!currentFloorPlanImage.Equals(Project.FloorPlanImagePath))
                {
                    //only convert image if it was changed
                    Project.imgToByteArray();
                }
                Project.Update();
                logger.Debug("Updating project...");
            }
        }
    }

    /// <summary>
    /// Interaction logic for CreateProjectWindow.xaml
    /// </summary>
    public partial class CreateProjectWindow : MetroWindow
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(CreateProjectWindow));

        private CreateProjectVM vm;
        private string currentFloorPlanImage;

        public CreateProjectWindow()
        {
            InitializeComponent();
            vm = new CreateProjectVM();
            this.DataContext = vm;
        }

        public void SetProject(ProjectModel pm)
        {
            vm.Project = pm;
            vm.currentFloorPlanImage = pm.FloorPlanImagePath;
        }

        private void saveProject_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier message; the name check runs before the image check, and the
            // first failure keeps the window open.
            this.errorMessage.Content = "";
            if (string.IsNullOrEmpty(vm.Project.Name))
            {
                this.errorMessage.Content = "Project name is required.";
                return;
            }

            if (string.IsNullOrEmpty(vm.Project.FloorPlanImagePath)) {
                this.errorMessage.Content = "Project floor plan image is required.";
                return;
            }

            logger.Debug("Project to save is: " + vm.Project.Name);
            vm.SaveProject();
            this.Close();
        }

        private void cancelProject_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void UploadFloorPlanButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string floorImagePath = WFSUtils.GetFloorImageFilePath();
            // An empty result leaves the current floor plan path unchanged.
            if (!String.IsNullOrEmpty(floorImagePath))
            {
                vm.Project.FloorPlanImagePath = floorImagePath;
            }
        }
    }
}
