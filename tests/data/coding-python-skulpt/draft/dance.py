print("dance")
