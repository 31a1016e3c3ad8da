/*
 * Survey project entity in survey_projects of the current survey file: name, description,
 * environment, floor-plan image as path and bytes, calibration, and minimum upload and download
 * speed and latency values. Stored properties go through ViewModelBase.Set for change
 * notification; lines, markers, file path and the decoded image are held in memory only. Insert,
 * Update and Delete each open their own context on SurveyDBHelper's current file, and the
 * floor-plan helpers read the image file into bytes and decode those bytes into a BitmapImage.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Windows.Media.Imaging;

namespace WiFiScanner.Classes.Database.entity.survey
{
    [Table("survey_projects")]
    public class ProjectModel : BaseModel
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ProjectModel));

        private string name;
        private string description;
        private SurveyEnvironmentType environmentType;
        private string floorPlanImagePath;
        private byte[] floorPlanByte;
        private double calibration;
        private double uploadMinSpeed;
        private double downloadMinSpeed;
        private double latency;

        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; } = -1;
        public string Name { get
            {
                return name;
            }
            set
            {
                Set(ref name, value);
            }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                Set(ref description, value);
            }
        }
        public SurveyEnvironmentType EnvironmentType
        {
            get
            {
                return environmentType;
            }
            set
            {
                Set(ref environmentType, value);
            }
        }
        public DateTime CreatedDate { get; set; }
        public string FloorPlanImagePath
        {
            get
            {
                return floorPlanImagePath;
            }
            set
            {
                Set(ref floorPlanImagePath, value);
            }
        }
        public byte[] FloorPlanByte
        {
            get
            {
                return floorPlanByte;
            }
            set
            {
                Set(ref floorPlanByte, value);
            }
        }
        public double Calibration
        {
            get
            {
                return calibration;
            }
            set
            {
                Set(ref calibration, value);
            }
        }
        public double UploadMinSpeed
        {
            get
            {
                return uploadMinSpeed;
            }
            set
            {
                Set(ref uploadMinSpeed, value);
            }
        }
        public double DownloadMinSpeed
        {
            get
            {
                return downloadMinSpeed;
            }
            set
            {
                Set(ref downloadMinSpeed, value);
            }
        }
        public double Latency
        {
            get
            {
                return latency;
            }
            set
            {
                Set(ref latency, value);
            }
        }


        #region Non-Persistent properties
        [NotMapped]
        public List<LineModel> Lines { get; set; }

        [NotMapped]
        public List<MarkerBase> Markers { get; set; }

        [NotMapped]
        public String DBFilePath { get; set; }

        [NotMapped]
        private BitmapImage fImage;
        [NotMapped]
        public BitmapImage FImage
        {
            get
            {
                return fImage;
            }
            set
            {
                Set(ref fImage, value);
            }
        }
        #endregion

        /// <summary>
        /// Opens the file with migration off, so the initializer stamps the latest version instead
        /// of running update steps or seeding the MCS table. Hides BaseModel.Insert rather than
        /// overriding it.
        /// </summary>
        public void Insert()
        {
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath, false))
            {
                // Creation time and the three limits are set on every insert, overwriting any
                // values assigned beforehand; the limits become -1.
                CreatedDate = DateTime.Now;
                UploadMinSpeed = -1;
                DownloadMinSpeed = -1;
                Latency = -1;
                _dbContext.ProjectModel.Add(this);
                _dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Hides BaseModel.Update and targets the survey file instead of the main database; errors
        /// are logged and swallowed.
        /// </summary>
        public void Update()
        {
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath,true))
            {
                try
                {
                    _dbContext.Entry(this).State = System.Data.Entity.EntityState.Modified; //Modified
                    _dbContext.SaveChanges();
                }catch(Exception ex)
                {
                    logger.Error("Unable to update...", ex);
                }
            }
        }

        /// <summary>
        /// Hides BaseModel.Delete; unlike that version, a failure is logged but not rethrown.
        /// </summary>
        public void Delete()
        {
            using (DBContext _dbContext = new DBContext(Helpers.SurveyDBHelper.Instance.CurrentSurveyFilePath, true))
            {
                try
                {
                    _dbContext.Entry(this).State = System.Data.Entity.EntityState.Deleted;
                    _dbContext.SaveChanges();
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to delete...", ex);
                }
            }
        }

        public override string ToString()
        {
            return "ID: " + this.Id + ", Name: " + Name;
        }

        /// <summary>
        /// Requires FloorPlanImagePath to name a readable file. The backing field is set directly,
        /// so no change notification is raised for FloorPlanByte, while FImage is rebuilt from the
        /// new bytes and does notify.
        /// </summary>
        public byte[] imgToByteArray()
        {
            byte[] imagem = File.ReadAllBytes(floorPlanImagePath);
            this.floorPlanByte = imagem;
            this.FImage = byteArrayToImage();
            return imagem;
        }
        public BitmapImage byteArrayToImage()
        {
            // Decodes floorPlanByte as it stands; null bytes make the MemoryStream constructor
            // throw.
            MemoryStream stream = new MemoryStream(floorPlanByte);
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }
    }
}
