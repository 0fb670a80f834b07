CREATE TABLE ImageUpload (Pictures nvarchar(500))
